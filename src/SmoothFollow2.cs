/*
 * Makes a camera follow a target. In orthographic mode it keeps the offset captured at Start and
 * eases toward it. Otherwise it eases to a point above and behind the target and turns to match
 * only the target's yaw. Start replaces damping with 50 or 7 depending on the mode.
 */
using UnityEngine;

public class SmoothFollow2 : MonoBehaviour {
	public Transform target;
	public float distance = 3.0f;
	public float height = 3.0f;
	private float damping = 5.0f;
	public float rotationDamping = 100.0f;
    private Vector3 cameraDiffPosition;
    public bool orthographic;

	void Start () 
	{
        // The target must be assigned before Start, since the offset is captured only once.
        cameraDiffPosition = target.position - transform.position;
        if(orthographic)
        {
            damping = 50f;
        }
        else
        damping = 7.0f;
	}

	void FixedUpdate () 
	{
        if(orthographic)
        {
            var desiredPosition =  target.position - cameraDiffPosition;
            // At a 0.02 s step, 0.02 × 50 = 1, so the camera effectively snaps each step.
            transform.position = Vector3.Lerp(transform.position, desiredPosition, Time.deltaTime * damping);
        }
        else
        {
		  	Vector3 wantedPosition = target.TransformPoint(0, height, -distance);
		  	transform.position = Vector3.Lerp (transform.position, wantedPosition, Time.deltaTime * damping);
		  	Quaternion wantedRotation = Quaternion.LookRotation(target.position - transform.position, target.up);
		  	// Keeps only the yaw, so the camera never pitches or rolls with the target.
		  	wantedRotation = Quaternion.AngleAxis(wantedRotation.eulerAngles.y,new Vector3(0,1,0));
		  	// With the default 100, t = 2 at a 0.02 s step, which clamps to 1. The rotation snaps
		  	// unless rotationDamping is lowered.
		  	transform.rotation = Quaternion.Slerp (transform.rotation, wantedRotation, Time.deltaTime * rotationDamping);
        }
	}
}
