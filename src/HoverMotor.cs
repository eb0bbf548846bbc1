/*
 * Drives a rigidbody hovercraft from the input fields powerInput, turnInput, rollQ, rollE and
 * boost, which Player fills each frame. Update pins the splash objects to the ground under the
 * craft and scales splash particle emission with speed. FixedUpdate removes sideways drift, lifts
 * each hover point, banks and slides the visual shipModel for rolls, then applies thrust and yaw.
 * When the craft is upside down it schedules Flip, a self-righting torque.
 */
using UnityEngine;
using SynchronizerData;

public class HoverMotor : MonoBehaviour {
	float hheight;
	
	public float speed = 90f;
	public float turnSpeed = 5f;
	public float hoverForce = 65f;
	public float hoverHeight = 3.5f;
    public float powerInput;
    public float turnInput;
    public bool rollQ;
    public bool rollE;
	public GameObject shipModel;
	public Transform[] hoverPoints;
	public GameObject[] splashes;
	public ParticleSystem[] splashParticles;
	public LayerMask hoverOnLayerMask; 

	[HideInInspector]
	public Rigidbody rigidBody;
	private bool invokedFlip;

	[HideInInspector]
	public bool boost;
	public TrailRenderer boostTrailRenderer;

	void Awake() 
	{
		rigidBody = GetComponent<Rigidbody>();
		hheight = hoverHeight;
	}

	void Update() 
	{
		// The ray has no layer mask or length limit, so any collider below counts. If nothing is
		// hit, the splashes keep their last position.
		Ray ray = new Ray(transform.position, Vector3.down);
		RaycastHit hit;
		if(Physics.Raycast(ray.origin, ray.direction, out hit)) {
			foreach(GameObject splash in splashes) {
				Vector3 p = splash.transform.position;
				p.y = hit.point.y;
				splash.transform.position = p;
			}
			foreach(ParticleSystem p in splashParticles) {
				// The rate is squared speed over five: at 10 units/s, 100 / 5 = 20.
				p.emissionRate = rigidBody.velocity.sqrMagnitude / 5f; 
			}
		}
		// Resets the centre of mass to the body's local origin every frame, replacing the value
		// Unity derives from the colliders.
		rigidBody.centerOfMass = new Vector3(0,0,0);
    }

	void FixedUpdate() {

		float storeY = rigidBody.velocity.y;

		// don't allow horizontal drift

		Vector3 vel = transform.InverseTransformDirection(rigidBody.velocity);
		vel.x = 0;
		Vector3 theVel = transform.TransformDirection(vel);
		theVel.y = storeY;
		rigidBody.velocity = theVel;

		bool turning = false;

		foreach(Transform hoverPoint in hoverPoints) {

			// This compares world y, not distance to the ground, so lift falls off linearly toward
			// an absolute altitude. A point at y 0 gets 65, at 1.75 it gets 32.5, and above 3.5 it
			// gets nothing.
			if(hoverPoint.position.y < hoverHeight) {
				float force = (hoverHeight - hoverPoint.position.y) / hoverHeight;

				Vector3 appliedHoverForce = Vector3.up * force * hoverForce;

				// Applying lift at each point makes uneven heights produce a torque that levels
				// the craft. Acceleration mode ignores mass.
				rigidBody.AddForceAtPosition(appliedHoverForce, hoverPoint.position, ForceMode.Acceleration);
			}
		}

		if(rollE) {
			if(turnInput < 0) {
				Quaternion a = Quaternion.AngleAxis(shipModel.transform.eulerAngles.z + 10 ,new Vector3(0,0,1));
				// At a 0.02 s step, t = 2 is clamped to 1, so the model snaps 10 degrees further
				// each step while steering against the roll. That also sets turning.
				shipModel.transform.localRotation = Quaternion.Slerp(shipModel.transform.localRotation, a, Time.deltaTime * 100);
				turning = true;
			}
			else 
			{
				Quaternion a = Quaternion.AngleAxis(90,new Vector3(0,0,1));
				shipModel.transform.localRotation = Quaternion.Slerp(shipModel.transform.localRotation, a, Time.deltaTime * 5);
			}
			
			
			// Slides the model sideways in proportion to speed: at 30 units/s it moves 2 units
			// right.
			Vector3 newPos = Vector3.right * rigidBody.velocity.magnitude / 15f;
			shipModel.transform.localPosition = Vector3.Lerp(shipModel.transform.localPosition, newPos, Time.deltaTime * 5);
		}
		else if(rollQ) {
			
			if(turnInput > 0) {
				Quaternion a = Quaternion.AngleAxis(shipModel.transform.eulerAngles.z - 10 ,new Vector3(0,0,1));
				shipModel.transform.localRotation = Quaternion.Slerp(shipModel.transform.localRotation, a, Time.deltaTime * 100);
				turning = true;
			}
			else
			{
				Quaternion a = Quaternion.AngleAxis(-90,new Vector3(0,0,1));
				shipModel.transform.localRotation = Quaternion.Slerp(shipModel.transform.localRotation, a, Time.deltaTime * 5);
			}

			Vector3 newPos = Vector3.left * rigidBody.velocity.magnitude / 15f;
			shipModel.transform.localPosition = Vector3.Lerp(shipModel.transform.localPosition, newPos, Time.deltaTime * 5);
		 }
		 else {
			// Banks the model against the yaw rate: 0.5 rad/s gives -20 degrees.
			Quaternion a = Quaternion.Euler(0,0,rigidBody.angularVelocity.y * -40);
			shipModel.transform.localRotation = Quaternion.Slerp(shipModel.transform.localRotation, a, Time.deltaTime * 5);
		
			Vector3 newPos = Vector3.zero;
			shipModel.transform.localPosition = Vector3.Lerp(shipModel.transform.localPosition, newPos, Time.deltaTime * 5);
		}

		Vector3 fwd = transform.forward;
		// Flattening forward keeps thrust horizontal when the craft pitches.
		fwd.y = 0;
		fwd.Normalize();

		float usedSpeed = speed;
		if(boost)
		{
			boostTrailRenderer.startWidth = 0.5f;
			usedSpeed = speed * 1.5f;
		}
		else
			boostTrailRenderer.startWidth = 0;

		// The 0.1 floor keeps a slow forward push even with zero or negative input, so reverse
		// never brakes.
		rigidBody.AddForce(Mathf.Max(powerInput, 0.1f) * usedSpeed * fwd);

		if(turning) {
			// Replaces the spin outright with a fixed 0.6 rad/s yaw in the direction of turnInput.
			rigidBody.angularVelocity = new Vector3(0,(turnInput > 0f ? 1 : -1) * 0.6f, 0);
		}
		else 
			rigidBody.AddTorque(0, turnInput * turnSpeed, 0);
		
		if(transform.up.y < 0) { 
			// Each step spent upside down queues another Flip 1.5 s later. CancelInvoke drops
			// every pending Flip once the craft is upright.
			Invoke("Flip", 1.5f);
		} else {
			CancelInvoke("Flip");
		}
	}

	void Flip() {
		rigidBody.AddRelativeTorque(0, 0, 180);
	}
}
