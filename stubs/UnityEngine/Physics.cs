// Stand-in for Unity's physics (Unity does not run here): rigidbodies integrate gravity, forces, torque and drag;
// colliders are world boxes that send OnCollisionEnter when they start to overlap; no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum ForceMode { Force, Acceleration }

public class Rigidbody : Component
{
    /// <summary>
    /// centerOfMass stays at the local origin unless set, while Unity derives it from the
    /// colliders.
    /// </summary>
    public Vector3 velocity, angularVelocity, centerOfMass;
    public float mass = 1, drag, angularDrag = 0.05f;
    Vector3 acceleration, angularAcceleration;

    /// <summary>
    /// Torque is divided by mass alone here, while Unity divides it by the body's inertia tensor.
    /// </summary>
    Vector3 PerMass(Vector3 f, ForceMode mode) => mode == ForceMode.Force ? f / mass : f;
    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => acceleration += PerMass(force, mode);
    public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularAcceleration += PerMass(torque, mode);
    public void AddTorque(float x, float y, float z) => AddTorque(new Vector3(x, y, z));
    public void AddRelativeTorque(float x, float y, float z) => AddTorque(transform.TransformDirection(new Vector3(x, y, z)));

    public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
    {
        AddForce(force, mode);
        AddTorque(Vector3.Cross(position - transform.TransformPoint(centerOfMass), force), mode);
    }

    internal void Integrate(float dt)
    {
        velocity = (velocity + (acceleration + Physics.gravity) * dt) * Mathf.Clamp01(1 - drag * dt);
        angularVelocity = (angularVelocity + angularAcceleration * dt) * Mathf.Clamp01(1 - angularDrag * dt);
        acceleration = angularAcceleration = Vector3.zero;
        transform.position += velocity * dt;
        transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
    }
}

public class Collider : Component
{
    public bool isTrigger;
    public Vector3 center;
    public virtual Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.zero);
}

public class BoxCollider : Collider
{
    public Vector3 size = Vector3.one;
    public override Bounds bounds
    {
        get
        {
            Vector3 half = Vector3.Scale(transform.lossyScale, size) / 2, r = transform.TransformDirection(Vector3.right * half.x),
                u = transform.TransformDirection(Vector3.up * half.y), f = transform.TransformDirection(Vector3.forward * half.z);
            Vector3 extents = new Vector3(Math.Abs(r.x) + Math.Abs(u.x) + Math.Abs(f.x), Math.Abs(r.y) + Math.Abs(u.y) + Math.Abs(f.y), Math.Abs(r.z) + Math.Abs(u.z) + Math.Abs(f.z));
            return new Bounds(base.bounds.center, extents);
        }
    }
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;
    public override Bounds bounds => new Bounds(base.bounds.center, Vector3.one * radius * transform.lossyScale.x);
}

public class Collision
{
    public Vector3 relativeVelocity;
}

public static class Physics
{
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

    internal static void Step()
    {
        foreach (var body in Engine.Active<Rigidbody>().ToList()) body.Integrate(Time.deltaTime);
        // sweep along x over the solid colliders' bounds
        var solid = Engine.Active<Collider>().Where(c => !c.isTrigger).Select(c => (collider: c, bounds: c.bounds)).OrderBy(s => s.bounds.min.x).ToList();
        var now = new HashSet<(Collider, Collider)>();
        // Triggers are left out of this sweep, so no OnTriggerEnter or other trigger message is
        // ever sent, unlike in Unity.
        for (int i = 0; i < solid.Count; i++)
            for (int j = i + 1; j < solid.Count && solid[j].bounds.min.x <= solid[i].bounds.max.x; j++)
                if (solid[i].collider.gameObject != solid[j].collider.gameObject && solid[i].bounds.Intersects(solid[j].bounds))
                {
                    Touch(solid[i].collider, solid[j].collider, now);
                    Touch(solid[j].collider, solid[i].collider, now);
                }
        touching = now;
    }

    static void Touch(Collider own, Collider other, HashSet<(Collider, Collider)> now)
    {
        var body = own.GetComponent<Rigidbody>();
        // A collider with no Rigidbody on its own object gets no OnCollisionEnter here. Unity
        // sends the message to both objects once either of them has a body.
        if (body == null || !now.Add((own, other)) || touching.Contains((own, other))) return;
        var otherBody = other.GetComponent<Rigidbody>();
        var collision = new Collision { relativeVelocity = body.velocity - (otherBody?.velocity ?? Vector3.zero) };
        foreach (var m in own.gameObject.components.OfType<MonoBehaviour>().ToList()) m.Send("OnCollisionEnter", collision);
    }

    // the nearest collider along the ray, leaving out those that hold its origin
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
    {
        hitInfo = new RaycastHit();
        float nearest = float.MaxValue;
        foreach (var c in Engine.Active<Collider>())
        {
            Bounds b = c.bounds;
            if (!b.Contains(origin) && b.IntersectRay(new Ray(origin, direction), out float d) && d < nearest)
            {
                nearest = d;
                hitInfo = new RaycastHit { point = origin + direction.normalized * d, collider = c };
            }
        }
        return hitInfo.collider != null;
    }
}
