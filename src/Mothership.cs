/*
 * Controls how a spawned obstacle looks. Start sets the shader's _SliceAmount to 1, and
 * FixedUpdate lowers it to zero over five seconds, giving a fade-in. Each obstacle gets a random
 * grey tint and a random choice of on-beat or off-beat. Once Player reports shouldDo1, it shakes
 * its renderer's scale on that beat, read from Player's BeatObserver.
 */
using UnityEngine;
using SynchronizerData;

public class Mothership : MonoBehaviour {
    HoverMotorMotherShip motor;
    public Renderer r;
    public bool fadeIn;

    float time;

    BeatObserver beatObserver;

    Vector3 scaleShake = new Vector3(20f, 20f, 20f);

    bool onbeat;

	// Use this for initialization
	void Start () {
        motor = GetComponent<HoverMotorMotherShip>();
        r.material.SetFloat("_SliceAmount", 1f);
        time = Time.time;
        // Relies on Player.Start having already set Player.instance.
        beatObserver = Player.instance.beatObserver;
        onbeat = Random.value >= 0.5f;
        // The tint ranges from 0.9 to 1.1: a random value of 0.3 gives 0.96.
        float val = Random.value * 0.2f + 0.9f;
        r.material.color = new Color(val, val, val); 
	}
	
	void Update () {
        if(Player.instance.shouldDo1)
        {
            // Tests the OnBeat flag in the observer's beat mask for this frame.
            if(onbeat && (beatObserver.beatMask & BeatType.OnBeat) == BeatType.OnBeat)
            {
                r.gameObject.ShakeScale(scaleShake, 0.5f, 0f);
            }
            if(!onbeat && (beatObserver.beatMask & BeatType.OffBeat) == BeatType.OffBeat)
            {
                r.gameObject.ShakeScale(scaleShake, 0.5f, 0f);
            }
        }
	}
	void FixedUpdate () {
        // Two seconds after Start this gives 0.6. The property stops being written once the value
        // reaches zero.
        float sliceAmount = 1f - (Time.time - time) / 5;
        if(sliceAmount > 0)
        r.material.SetFloat("_SliceAmount", sliceAmount);
	}

    void OnDisable()
    {
        r.material.SetFloat("_SliceAmount", 0f);
    }
}
