// Replacement of iTween's ShakeScale extension, written from its caller: after the delay, for the given time,
// the object's scale shakes by a random offset within the amount that dies down, then is its own again.
using UnityEngine;

public static class iTweenExtensions
{
    public static void ShakeScale(this GameObject target, Vector3 amount, float time, float delay)
    {
        var shake = target.GetComponent<ScaleShake>() ?? target.AddComponent<ScaleShake>();
        shake.amount = amount;
        shake.time = time;
        shake.start = Time.time + delay;
    }
}

public class ScaleShake : MonoBehaviour
{
    public Vector3 amount;
    public float time, start;
    Vector3 scale;

    void Awake()
    {
        scale = transform.localScale;
    }

    void Update()
    {
        float t = (Time.time - start) / time;
        if (t < 0) return;
        Vector3 offset = t >= 1 ? Vector3.zero : Vector3.Scale(amount, new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f))) * (1 - t);
        transform.localScale = scale + offset;
    }
}
