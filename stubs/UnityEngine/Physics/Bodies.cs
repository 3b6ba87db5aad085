// Stand-in for Unity's 2D rigid bodies and joints: velocity, forces and damping, and the fixed
// joint that holds a connected body at its offset until pulled too hard.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        [NonSerialized] Vector2 _force;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        /// <summary>A force counts in the next step (dv = f / m * dt); an impulse changes velocity at once.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else _force += force;
        }

        internal float InverseMass => 1f / mass;

        internal void Integrate(float dt)
        {
            velocity += (Physics2D.Gravity * gravityScale + _force / mass) * dt;
            _force = Vector2.zero;
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            transform.position += (Vector3)(velocity * dt);
            if (angularVelocity != 0f) transform.rotation = Quaternion.Euler(0f, 0f, angularVelocity * dt) * transform.rotation;
        }
    }

    [RequireComponent(typeof(Rigidbody2D))]
    public class Joint2D : Behaviour
    {
        [SerializeField] Rigidbody2D m_ConnectedBody;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
        [NonSerialized] Rigidbody2D _heldBody;
        [NonSerialized] Vector2 _offset;
        [NonSerialized] bool _broken;

        /// <summary>Setting it records where the body sits in this body's frame; the joint keeps it there.</summary>
        public Rigidbody2D connectedBody
        {
            get => m_ConnectedBody;
            set { m_ConnectedBody = value; Record(); }
        }

        void Record()
        {
            _heldBody = m_ConnectedBody;
            if (m_ConnectedBody == null) return;
            Transform own = transform;
            _offset = Quaternion.Inverse(own.rotation) * (Vector3)(m_ConnectedBody.position - (Vector2)own.position);
        }

        /// <summary>After a physics step: moves the connected body to its offset with this body's velocity, or breaks.</summary>
        internal void Hold()
        {
            if (_broken || m_ConnectedBody == null || !m_ConnectedBody.gameObject.activeInHierarchy) return;
            if (!ReferenceEquals(_heldBody, m_ConnectedBody)) Record();
            Rigidbody2D own = GetComponent<Rigidbody2D>();
            Vector2 ownVelocity = own == null ? Vector2.zero : own.velocity;
            float force = m_ConnectedBody.mass * (ownVelocity - m_ConnectedBody.velocity).magnitude / Time.fixedDeltaTime;
            if (force > breakForce)
            {
                _broken = true;
                Destroy(this);
                Messages.Send(gameObject, "OnJointBreak2D", this);
                return;
            }
            m_ConnectedBody.position = (Vector2)transform.position + (Vector2)(transform.rotation * (Vector3)_offset);
            m_ConnectedBody.velocity = ownVelocity;
        }
    }

    public class FixedJoint2D : Joint2D { }
}
