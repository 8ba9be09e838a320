// Stand-in for UnityEngine.Physics, Ray, RaycastHit, Collision and QueryTriggerInteraction: ray and sphere casts against the scene's colliders, and contacts that the host or a test reports, delivered in the next fixed step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    /// <summary>Stand-in only: the phase of a contact that the host or a test reports with Physics.ReportContact.</summary>
    public enum ContactPhase
    {
        Enter,
        Stay,
        Exit
    }

    public struct Ray
    {
        Vector3 originValue;
        Vector3 directionValue;

        public Ray(Vector3 origin, Vector3 direction)
        {
            originValue = origin;
            directionValue = direction.normalized;
        }

        public Vector3 origin
        {
            get => originValue;
            set => originValue = value;
        }

        public Vector3 direction
        {
            get => directionValue;
            set => directionValue = value.normalized;
        }

    }

    public struct RaycastHit
    {
        internal Collider hitCollider;

        public Collider collider => hitCollider;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;

        public Transform transform => rigidbody != null ? rigidbody.transform : hitCollider != null ? hitCollider.transform : null;
    }

    // What one side of a contact sees: the other side's collider and body.
    public class Collision
    {
        internal Collision(Collider self, Collider other)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            Rigidbody own = self.attachedRigidbody;
            relativeVelocity = Velocity(rigidbody) - Velocity(own);
            float mSelf = Mass(own), mOther = Mass(rigidbody);
            float mass = mSelf > 0f && mOther > 0f ? mSelf * mOther / (mSelf + mOther) : Mathf.Max(mSelf, mOther);
            impulse = relativeVelocity * mass;
        }

        static Vector3 Velocity(Rigidbody body) => body != null && !body.isKinematic ? body.velocity : Vector3.zero;

        static float Mass(Rigidbody body) => body != null && !body.isKinematic ? body.mass : 0f;

        public Collider collider { get; }

        public Rigidbody rigidbody { get; }

        public GameObject gameObject => collider.gameObject;

        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;

        // The other body's velocity less this one's (static or kinematic sides count as still).
        public Vector3 relativeVelocity { get; }

        // Approximate: the relative velocity times the effective mass of the moving bodies.
        public Vector3 impulse { get; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Triggers win: if either collider is a trigger both sides get OnTrigger*(other collider), else OnCollision*(Collision).
        // Each side's rigidbody object gets them too when it is another object. Colliders disabled or inactive by then get nothing.
        /// <summary>Stand-in only (host, tests): two colliders touch; the next fixed step sends OnTrigger*/OnCollision* + phase to both sides, as the engine would.</summary>
        public static void ReportContact(Collider a, Collider b, ContactPhase phase) => PhysicsWorld.Report(a, b, phase);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(PhysicsWorld.Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // The *All queries return the hits in no particular order (scene order here), as Unity does.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).Where(h => !h.startOverlap).Select(h => h.hit).ToArray();

        // As Unity: colliders that the sphere already overlaps at the origin are not reported.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(PhysicsWorld.Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        // As Unity: colliders overlapped at the origin come with distance 0, point zero and the normal against the sweep.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsWorld.Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction).Select(h => h.hit).ToArray();

        static bool Nearest(List<(RaycastHit hit, bool startOverlap)> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            bool found = false;
            foreach (var h in hits)
            {
                if (!h.startOverlap && (!found || h.hit.distance < hitInfo.distance))
                {
                    hitInfo = h.hit;
                    found = true;
                }
            }
            return found;
        }
    }

    // The fixed-step work of the physics stand-in: moving the bodies, then delivering the reported contacts.
    internal static class PhysicsWorld
    {
        static readonly List<(Collider a, Collider b, ContactPhase phase)> contacts = new List<(Collider, Collider, ContactPhase)>();

        static PhysicsWorld() => EngineLoop.PhysicsStep += Step;

        internal static void Hook()
        {
        }

        internal static void Report(Collider a, Collider b, ContactPhase phase)
        {
            if (a is null || b is null)
            {
                throw new ArgumentNullException(a is null ? nameof(a) : nameof(b));
            }
            contacts.Add((a, b, phase));
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            Rigidbody.all.RemoveAll(b => !b.IsAlive);
            foreach (Rigidbody body in Rigidbody.all.ToArray())
            {
                if (body.IsAlive && body.gameObject != null && !body.gameObject.IsAsset && body.gameObject.activeInHierarchy)
                {
                    body.Integrate(dt);
                }
            }
            var batch = contacts.ToArray();
            contacts.Clear();
            foreach (var (a, b, phase) in batch)
            {
                Deliver(a, b, phase);
            }
        }

        static bool Live(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        // As Unity: no message for a collider that was destroyed, disabled or deactivated meanwhile.
        static void Deliver(Collider a, Collider b, ContactPhase phase)
        {
            if (!Live(a) || !Live(b))
            {
                return;
            }
            if (a.isTrigger || b.isTrigger)
            {
                string method = "OnTrigger" + phase;
                SendTo(a, method, b);
                SendTo(b, method, a);
            }
            else
            {
                string method = "OnCollision" + phase;
                SendTo(a, method, new Collision(a, b));
                SendTo(b, method, new Collision(b, a));
            }
        }

        static void SendTo(Collider self, string method, object arg)
        {
            GameObject own = self.gameObject;
            Rigidbody body = self.attachedRigidbody;
            EngineLoop.Send(own, method, arg);
            if (body != null && body.gameObject != own && body.gameObject.activeInHierarchy)
            {
                EngineLoop.Send(body.gameObject, method, arg);
            }
        }

        internal static List<(RaycastHit hit, bool startOverlap)> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction triggers)
        {
            var hits = new List<(RaycastHit, bool)>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f)
            {
                return hits;
            }
            Vector3 d = direction.normalized;
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is Collider col) || !col.IsAlive || !col.enabled || (col.isTrigger && triggers == QueryTriggerInteraction.Ignore))
                    {
                        continue;
                    }
                    if (!col.Cast(origin, d, radius, out float t, out Vector3 point, out Vector3 normal, out bool startOverlap))
                    {
                        continue;
                    }
                    if (startOverlap)
                    {
                        hits.Add((new RaycastHit { hitCollider = col, point = Vector3.zero, normal = -d, distance = 0f }, true));
                    }
                    else if (t <= maxDistance)
                    {
                        hits.Add((new RaycastHit { hitCollider = col, point = point, normal = normal, distance = t }, false));
                    }
                }
            }
            return hits;
        }
    }
}
