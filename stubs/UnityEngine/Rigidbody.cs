// Stand-in for UnityEngine.Rigidbody and the joints, kept plain: each fixed step a body integrates its
// forces, torques, gravity and damping into velocity and angular velocity and moves its transform; a body
// whose motion stays below the sleep threshold falls asleep. Nothing collides. A FixedJoint keeps its body
// where it was against the connected body (or the world), following it; the connected body feels nothing.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        const float sleepthreshold = 0.005f, sleeptime = 0.4f;
        Vector3 v, w;
        float _mass = 1f;
        bool sleeping;
        float still;
        // forces (N) and torques (N m) collected until the next step
        Vector3 force, torque;
        Quaternion? moverotation;
        Vector3? inertia;

        public float mass { get => _mass; set { _mass = Math.Max(value, 1e-7f); inertia = null; } }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 50f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get => v; set { v = value; WakeUp(); } }
        public Vector3 angularVelocity { get => w; set { w = value; WakeUp(); } }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force) { this.force += force; WakeUp(); }
        public void AddTorque(Vector3 torque) { this.torque += torque; WakeUp(); }
        public void MoveRotation(Quaternion rot) { moverotation = rot; }

        public bool IsSleeping() => sleeping;
        public void Sleep() { sleeping = true; v = w = Vector3.zero; clear(); }
        public void WakeUp() { sleeping = false; still = 0f; }

        void clear() { force = torque = Vector3.zero; }

        // the inertia of a solid box around the body's colliders (unit inertia without colliders)
        Vector3 inertiatensor()
        {
            if (inertia.HasValue) return inertia.Value;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 p = transform.position, min = Vector3.zero, max = Vector3.zero;
            bool any = false;
            foreach (Collider c in gameObject.GetComponentsInChildren<Collider>(true))
            {
                if (c.isTrigger || !c.shape(out Shape s)) continue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = s.c + s.q * new Vector3((i & 1) == 0 ? -s.h.x : s.h.x, (i & 2) == 0 ? -s.h.y : s.h.y, (i & 4) == 0 ? -s.h.z : s.h.z);
                    Vector3 l = inv * (corner - p);
                    if (!any) { min = max = l; any = true; }
                    min = Vector3.Min(min, l); max = Vector3.Max(max, l);
                }
            }
            Vector3 d = max - min;
            Vector3 it = !any ? Vector3.one : new Vector3(d.y * d.y + d.z * d.z, d.x * d.x + d.z * d.z, d.x * d.x + d.y * d.y) * (_mass / 12f);
            it = Vector3.Max(it, new Vector3(1e-4f, 1e-4f, 1e-4f));
            inertia = it;
            return it;
        }
        // world torque to angular velocity change through the inverse inertia
        Vector3 angular(Vector3 t)
        {
            Quaternion r = transform.rotation;
            Vector3 l = Quaternion.Inverse(r) * t, i = inertiatensor();
            return r * new Vector3(l.x / i.x, l.y / i.y, l.z / i.z);
        }

        internal void step(float dt)
        {
            if (destroyed || !gameObject.activeInHierarchy) return;
            if (moverotation.HasValue) { transform.rotation = moverotation.Value; moverotation = null; }
            if (isKinematic || sleeping) { clear(); return; }
            bool pushed = force != Vector3.zero || torque != Vector3.zero;
            v += (force / _mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            w += angular(torque * dt);
            clear();
            v *= Math.Max(0f, 1f - linearDamping * dt);
            w *= Math.Max(0f, 1f - angularDamping * dt);
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            transform.position += v * dt;
            float angle = w.magnitude * dt;
            if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, w) * transform.rotation;
            // mass-normalized kinetic energy below the threshold for a while: asleep
            Vector3 i = inertiatensor(), lw = Quaternion.Inverse(transform.rotation) * w;
            float energy = 0.5f * v.sqrMagnitude + 0.5f * (i.x * lw.x * lw.x + i.y * lw.y * lw.y + i.z * lw.z * lw.z) / _mass;
            if (!pushed && energy < sleepthreshold) { still += dt; if (still >= sleeptime) Sleep(); }
            else still = 0f;
        }
        internal void follow(Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angularvelocity)
        {
            transform.position = pos; transform.rotation = rot; v = velocity; w = angularvelocity;
        }
    }

    // a joint needs a Rigidbody on its object: adding one adds the body
    public class Joint : Component
    {
        Rigidbody _connected;
        bool held;
        Vector3 relpos;
        Quaternion relrot;

        public Rigidbody connectedBody { get => _connected; set { _connected = value; held = false; } }

        internal override void onadded() { if (gameObject.existing<Rigidbody>() == null) gameObject.AddComponent<Rigidbody>(); }

        // before the bodies move: a new joint takes the place its body has against the connected one
        internal void hold()
        {
            Rigidbody rb = gameObject.existing<Rigidbody>();
            if (held || destroyed || rb == null) return;
            Quaternion oq = _connected ? _connected.rotation : Quaternion.identity;
            relpos = Quaternion.Inverse(oq) * (rb.position - (_connected ? _connected.position : Vector3.zero));
            relrot = Quaternion.Inverse(oq) * rb.rotation;
            held = true;
        }
        // after the bodies moved: this body is put back where it was against the connected one
        internal void step()
        {
            Rigidbody rb = gameObject.existing<Rigidbody>();
            if (destroyed || rb == null || !gameObject.activeInHierarchy) return;
            hold();
            Rigidbody other = _connected;
            Vector3 op = other ? other.position : Vector3.zero, ov = other ? other.linearVelocity : Vector3.zero, ow = other ? other.angularVelocity : Vector3.zero;
            Quaternion oq = other ? other.rotation : Quaternion.identity;
            Vector3 p = op + oq * relpos;
            rb.follow(p, oq * relrot, ov + Vector3.Cross(ow, p - op), ow);
        }
    }
    public class FixedJoint : Joint { }
}
