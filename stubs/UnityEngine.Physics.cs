// Stand-in for the Unity engine's physics (UnityEngine): plain bodies that fall and take forces,
// and spheres tested for overlap each fixed step. Enter messages only; no collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool detectCollisions = true;
        private bool m_sleeping;

        public void AddForce(Vector3 _force, ForceMode _mode = ForceMode.Force)
        {
            // The velocity changes at once in this stub, while Unity applies the force during the
            // next physics step.
            velocity = velocity + _force / mass * Time.fixedDeltaTime;
            m_sleeping = false;
        }

        public void Sleep()
        {
            velocity = Vector3.zero;
            m_sleeping = true;
        }

        public void WakeUp() { m_sleeping = false; }
        public bool IsSleeping() { return m_sleeping; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        private static HashSet<(Collider, Collider)> m_touching = new HashSet<(Collider, Collider)>();

        // Moves the awake bodies, then sends an Enter message for each pair that starts to overlap.
        // Pairs are tracked while a body ignores collisions too, so leaving a trigger it sat in
        // sends nothing.
        internal static void Step(float _deltaTime)
        {
            List<GameObject> active = GameObject.m_all.Where(_gameObject => _gameObject.activeInHierarchy).ToList();
            List<SphereCollider> colliders = active.SelectMany(_gameObject => _gameObject.m_components.OfType<SphereCollider>()).Where(_collider => _collider.enabled).ToList();
            HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

            foreach (Rigidbody body in active.SelectMany(_gameObject => _gameObject.m_components.OfType<Rigidbody>()).ToList())
            {
                if (!body.IsSleeping())
                {
                    if (body.useGravity)
                        body.velocity = body.velocity + gravity * _deltaTime;
                    body.transform.position = body.transform.position + body.velocity * _deltaTime;
                }

                foreach (SphereCollider own in colliders.Where(_collider => _collider.gameObject == body.gameObject))
                {
                    foreach (SphereCollider other in colliders.Where(_collider => _collider.gameObject != body.gameObject))
                    {
                        // The radius is used as set, unlike Unity, which scales a sphere's radius
                        // by its transform's largest scale axis.
                        if ((own.transform.position - other.transform.position).magnitude >= own.radius + other.radius)
                            continue;
                        touching.Add((own, other));
                        if (m_touching.Contains((own, other)) || !body.detectCollisions || !body.gameObject.activeInHierarchy)
                            continue;
                        // Only the moving body's own scripts get the message, and a collider
                        // without a body gets none, unlike Unity, which sends it to the objects on
                        // both sides of the pair.
                        foreach (MonoBehaviour behaviour in body.gameObject.m_components.OfType<MonoBehaviour>().ToArray())
                        {
                            if (own.isTrigger || other.isTrigger)
                                behaviour.Send("OnTriggerEnter", other);
                            else
                                behaviour.Send("OnCollisionEnter", new Collision { collider = other });
                        }
                    }
                }
            }
            m_touching = touching;
        }
    }
}
