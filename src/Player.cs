/*
 * Turns keyboard input into HoverMotor fields each frame, or zeroes them while UI reports game
 * over. Exposes itself through the static instance for Mothership. Sets shouldDo1 once 18 s pass
 * since Start, unless LevelController's overrideShouldDo1 forces it off. Widens the main camera's
 * field of view at high forward speed. Any collision ends the game.
 */
using UnityEngine;
using SynchronizerData;

public class Player : MonoBehaviour
{
    public BeatObserver beatObserver;

    [HideInInspector]
    public static Player instance;

	void Start ()
    {
        instance = this;
		motor = GetComponent<HoverMotor>();
        fov = Camera.main.fieldOfView;
        orthoSize = Camera.main.orthographicSize;
        beatObserver = GetComponent<BeatObserver>();
        BeatSynchronizer.OnAudioStart += OnAudioStart;
        shouldDo1 = false;
        syncTime = Time.time;
	}

    public double syncTime = 0f;

    void OnAudioStart(double syncTime)
    {
    }
	
    double firstDrop = 18.0;

    public bool shouldDo1;

    public bool overrideShouldDo1;

	void Update () {
        // Once true, shouldDo1 stays true until the override forces it false. When the override
        // clears after 18 s, the flag returns on the next frame.
        if(Time.time - syncTime > firstDrop && !overrideShouldDo1)
        {
            shouldDo1 = true;
        }
        if(overrideShouldDo1)
        {
            shouldDo1 = false;
        }
        if (Input.GetKeyDown (KeyCode.Escape))
			Application.Quit();
		// Reloading with H is blocked while the UI input field has focus, so typing an H does not
		// restart.
		if(Input.GetKeyDown(KeyCode.H) && !UI.instance.inputfield.isFocused)
			Application.LoadLevel(0);

        if(UI.instance.gover)
        {
            motor.powerInput = 0;
            motor.turnInput = 0;
            motor.rollE = false;
            motor.rollQ = false;
            motor.boost = false;
        }
        else
        {
            motor.powerInput = Input.GetAxis("Vertical");
            motor.turnInput = Input.GetAxis("Horizontal");
            motor.rollE = Input.GetKey(KeyCode.E);
            motor.rollQ = Input.GetKey(KeyCode.Q);
            motor.boost = Input.GetKey(KeyCode.Space);
        }

        // Adds a third of the local forward speed above 218: at 248 units/s the view widens by 10
        // degrees.
        Camera.main.fieldOfView = fov + Mathf.Max(0, transform.InverseTransformDirection(motor.rigidBody.velocity).z - 218) / 3;
	}

    void OnCollisionEnter(Collision col)
    { 
        Debug.Log("OUCH" + col.relativeVelocity.magnitude);

        // Any collision ends the game regardless of speed; the log only reports the impact speed.
        UI.instance.GameOver();
    }

	private HoverMotor motor;

	private float fov;
    private float orthoSize;
}
