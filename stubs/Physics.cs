// Stand-in for Unity (UnityEngine): box colliders, rigid bodies, ray casts and trigger messages,
// written from what the scripts call. Unity's physics engine can't be had here: bodies move by
// their velocity and nothing collides; the step that runs this lives in Host.cs.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
    }

    /// <summary>A box in its object's local frame.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>World-space bounds: exact for turns in steps of 90 degrees.</summary>
        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            Quaternion r = transform.rotation;
            Vector3 a = r * new Vector3(size.x / 2, 0, 0), b = r * new Vector3(0, size.y / 2, 0), c = r * new Vector3(0, 0, size.z / 2);
            var e = new Vector3(Mathf.Abs(a.x) + Mathf.Abs(b.x) + Mathf.Abs(c.x), Mathf.Abs(a.y) + Mathf.Abs(b.y) + Mathf.Abs(c.y),
                Mathf.Abs(a.z) + Mathf.Abs(b.z) + Mathf.Abs(c.z));
            Vector3 mid = transform.TransformPoint(center);
            min = mid - e;
            max = mid + e;
        }

        /// <summary>Distance at which the ray enters the box; false when it misses or starts inside.</summary>
        internal bool Enters(Ray ray, out float distance)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 o = inv * (ray.origin - transform.TransformPoint(center)), d = inv * ray.direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            bool enters = Slab(o.x, d.x, size.x / 2, ref near, ref far) && Slab(o.y, d.y, size.y / 2, ref near, ref far)
                && Slab(o.z, d.z, size.z / 2, ref near, ref far) && near <= far && near >= 0;
            distance = near;
            return enters;
        }

        static bool Slab(float o, float d, float h, ref float near, ref float far)
        {
            if (Mathf.Abs(d) < 1e-9f) return Mathf.Abs(o) <= h;
            float t1 = (-h - o) / d, t2 = (h - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > near) near = t1;
            if (t2 < far) far = t2;
            return true;
        }
    }

    public enum ForceMode { Force, Acceleration }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7f;
        Vector3 force, torque;

        public void AddForce(Vector3 f) => force += f;

        public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            t = transform.rotation * t;
            torque += mode == ForceMode.Acceleration ? t : t / mass;
        }

        internal void Integrate(float dt)
        {
            velocity += force / mass * dt;
            angularVelocity += torque * dt;
            force = torque = Vector3.zero;
            if (angularVelocity.magnitude > maxAngularVelocity)
                angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            transform.position += velocity * dt;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        /// <summary>The nearest solid box the ray enters, on an active object not on layer 2.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit { distance = float.PositiveInfinity };
            foreach (var box in Engine.Boxes())
            {
                if (!box.isTrigger && box.gameObject.layer != 2 && box.Enters(ray, out float d) && d < hit.distance)
                    hit = new RaycastHit { collider = box, distance = d };
            }
            return hit.collider != null;
        }
    }
}
