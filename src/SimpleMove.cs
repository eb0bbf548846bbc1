using UnityEngine;

public class SimpleMove : MonoBehaviour {
    public Vector3 rotation;
    public float move;
	
	// Update is called once per frame
	void Update () {
        transform.Rotate(rotation);
        transform.Translate(transform.forward * move, Space.World);
	}
}
