// Stand-in for Unity's physics (Unity does not run here): rigidbodies integrate gravity, forces, torque and drag;
// colliders are world boxes that raise OnCollisionEnter when they start to overlap; no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public float mass = 1, drag, angularDrag = 0.05f;
        public bool useGravity = true;
        Vector3 acceleration, angularAcceleration;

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
            velocity = (velocity + (acceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt) * Mathf.Clamp01(1 - drag * dt);
            angularVelocity = (angularVelocity + angularAcceleration * dt) * Mathf.Clamp01(1 - angularDrag * dt);
            acceleration = angularAcceleration = Vector3.zero;
            transform.position += velocity * dt;
            float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity) * transform.rotation;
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
                Vector3 half = Vector3.Scale(transform.lossyScale, size) / 2, e = Vector3.zero;
                Quaternion r = transform.rotation;
                foreach (var axis in new[] { Vector3.right * half.x, Vector3.up * half.y, Vector3.forward * half.z })
                {
                    Vector3 w = r * axis;
                    e += new Vector3(Math.Abs(w.x), Math.Abs(w.y), Math.Abs(w.z));
                }
                return new Bounds(base.bounds.center, e);
            }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(base.bounds.center, Vector3.one * radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))));
            }
        }
    }

    public class Collision
    {
        public Vector3 relativeVelocity;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<T> Active<T>() where T : Component =>
            Engine.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());

        internal static void Step()
        {
            var bodies = Active<Rigidbody>().ToList();
            foreach (var body in bodies) body.Integrate(Time.deltaTime);
            var solid = Active<Collider>().Where(c => !c.isTrigger).Select(c => (collider: c, bounds: c.bounds)).OrderBy(s => s.bounds.min.x).ToList();
            var now = new HashSet<(Collider, Collider)>();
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
            if (body == null || !now.Add((own, other)) || touching.Contains((own, other))) return;
            var otherBody = other.GetComponent<Rigidbody>();
            var collision = new Collision { relativeVelocity = body.velocity - (otherBody == null ? Vector3.zero : otherBody.velocity) };
            foreach (var m in own.gameObject.components.OfType<MonoBehaviour>().ToList()) m.Send("OnCollisionEnter", collision);
        }

        // the nearest collider along the ray, leaving out those that hold its origin
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            var ray = new Ray(origin, direction);
            foreach (var c in Active<Collider>())
            {
                Bounds b = c.bounds;
                if (!b.Contains(origin) && b.IntersectRay(ray, out float d) && d < hitInfo.distance)
                    hitInfo = new RaycastHit { point = origin + ray.direction * d, distance = d, collider = c };
            }
            return hitInfo.collider != null;
        }
    }
}
