// Stand-in for UnityEngine.Rigidbody, RigidbodyConstraints and ForceMode: velocity, forces by mode, gravity, drag and constraints, integrated each fixed step (no collision response).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();

        float massValue = 1f;
        float dragValue;
        float angularDragValue = 0.05f;
        bool useGravityValue = true;
        bool isKinematicValue;
        RigidbodyConstraints constraintsValue;
        [NonSerialized] Vector3 velocityValue;
        [NonSerialized] Vector3 angularVelocityValue;
        [NonSerialized] Vector3 pendingVelocityChange;

        static Rigidbody() => PhysicsWorld.Hook();

        public Rigidbody() => all.Add(this);

        public Vector3 velocity
        {
            get => velocityValue;
            set => velocityValue = value;
        }

        public Vector3 angularVelocity
        {
            get => angularVelocityValue;
            set => angularVelocityValue = value;
        }

        public float mass
        {
            get => massValue;
            set => massValue = Mathf.Max(value, 1e-7f);
        }

        public float drag
        {
            get => dragValue;
            set => dragValue = Mathf.Max(value, 0f);
        }

        public bool useGravity
        {
            get => useGravityValue;
            set => useGravityValue = value;
        }

        public bool isKinematic
        {
            get => isKinematicValue;
            set => isKinematicValue = value;
        }

        public RigidbodyConstraints constraints
        {
            get => constraintsValue;
            set => constraintsValue = value;
        }

        public bool freezeRotation
        {
            get => (constraintsValue & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraintsValue = value ? constraintsValue | RigidbodyConstraints.FreezeRotation : constraintsValue & ~RigidbodyConstraints.FreezeRotation;
        }

        // Every mode becomes a change of velocity that the next fixed step applies, as the engine applies forces in its step.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematicValue)
            {
                return;
            }
            pendingVelocityChange += mode switch
            {
                ForceMode.Force => force / massValue * Time.fixedDeltaTime,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / massValue,
                _ => force
            };
        }

        internal void Integrate(float dt)
        {
            if (isKinematicValue)
            {
                pendingVelocityChange = Vector3.zero;
                return;
            }
            Vector3 v = velocityValue + pendingVelocityChange;
            pendingVelocityChange = Vector3.zero;
            if (useGravityValue)
            {
                v += Physics.gravity * dt;
            }
            v *= Mathf.Max(0f, 1f - dragValue * dt);
            // Angular velocity is never capped here, unlike Unity, which limits it to the body's
            // maxAngularVelocity.
            Vector3 w = angularVelocityValue * Mathf.Max(0f, 1f - angularDragValue * dt);
            v = Constrain(v, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
            w = Constrain(w, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
            velocityValue = v;
            angularVelocityValue = w;
            Transform t = transform;
            // The body never sleeps in this stub, unlike Unity, where a slow body comes to rest.
            // Any nonzero velocity keeps it moving each step.
            if (v.sqrMagnitude > 0f)
            {
                t.position += v * dt;
            }
            if (w.sqrMagnitude > 0f)
            {
                t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
            }
        }

        Vector3 Constrain(Vector3 v, RigidbodyConstraints x, RigidbodyConstraints y, RigidbodyConstraints z) => new Vector3(
            (constraintsValue & x) != 0 ? 0f : v.x,
            (constraintsValue & y) != 0 ? 0f : v.y,
            (constraintsValue & z) != 0 ? 0f : v.z);
    }
}
