// Plain stand-in for the Unity engine, written from the calls that the game's scripts make; not Unity's code.
// Bodies, wheels, colliders, the camera and the raycast. The physics step is a plain rolling model,
// not a physics engine: the torque added to a body's wheels pushes the body along x.
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        // Degrees a second.
        public float angularVelocity;
        public float mass = 1f;
        internal float torque;

        public void AddTorque(float torque) { this.torque += torque; }
    }

    public class WheelJoint2D : Component
    {
        // The wheel.
        public Rigidbody2D connectedBody;
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
    }

    public class Collider2D : Component
    {
        public PhysicsMaterial2D sharedMaterial;
        internal virtual bool Holds(Vector2 point) { return false; }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool Holds(Vector2 point) { return (point - (Vector2)transform.position).magnitude <= radius; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override bool Holds(Vector2 point)
        {
            var offset = point - (Vector2)transform.position;
            return Mathf.Abs(offset.x) <= size.x / 2 && Mathf.Abs(offset.y) <= size.y / 2;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        // With no direction: the first active collider that holds the point.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return new RaycastHit2D { collider = Host.Components.OfType<Collider2D>().FirstOrDefault(c => c.Holds(origin)) };
        }

        // Force = -torque / wheel radius, acceleration = force / mass; the wheels roll with the body.
        internal static void Simulate(float step)
        {
            var bodies = Host.Components.OfType<Rigidbody2D>().ToList();
            foreach (var body in bodies)
            {
                var wheels = body.gameObject.components.OfType<WheelJoint2D>().Select(j => j.connectedBody).Where(w => w != null).ToList();
                if (wheels.Count == 0) continue;
                float force = wheels.Sum(w => -w.torque / Radius(w));
                body.velocity += new Vector2(force / body.mass * step, 0);
                body.transform.position += (Vector3)(body.velocity * step);
                foreach (var wheel in wheels) wheel.angularVelocity = -body.velocity.x / Radius(wheel) * Mathf.Rad2Deg;
            }
            foreach (var body in bodies) body.torque = 0;
        }

        static float Radius(Rigidbody2D wheel) { return wheel.GetComponent<CircleCollider2D>().radius; }
    }

    public class Camera : Component
    {
        public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); } }

        // One screen unit is one world unit, measured from the camera's position.
        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            return new Vector3(transform.position.x + point.x, transform.position.y + point.y, point.z);
        }
    }
}
