/*
 * Stripped-down hover physics for the obstacles LevelController spawns, which receive its
 * blockSpeed as powerInput. Each physics step gives hover points below hoverHeight a lift that
 * grows with their depth, as HoverMotor does. It then pushes the body along its flattened forward
 * direction. There is no steering, rolling or drift correction.
 */
using UnityEngine;
using SynchronizerData;

public class HoverMotorMotherShip : MonoBehaviour {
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

	void FixedUpdate() {
		foreach(Transform hoverPoint in hoverPoints) {
			if(hoverPoint.position.y < hoverHeight) {
				float force = (hoverHeight - hoverPoint.position.y) / hoverHeight;

				Vector3 appliedHoverForce = Vector3.up * force * hoverForce;

				rigidBody.AddForceAtPosition(appliedHoverForce, hoverPoint.position, ForceMode.Acceleration);
			}
		}

        Vector3 fwd = transform.forward;
        fwd.y = 0;
        fwd.Normalize();

        // Negative input clamps to zero, so an obstacle never reverses. Acceleration mode makes
        // the push mass-independent: 0.5 × 90 gives 45 units/s².
        rigidBody.AddForce(Mathf.Max(powerInput, 0f) * speed * fwd, ForceMode.Acceleration);

	}
}
