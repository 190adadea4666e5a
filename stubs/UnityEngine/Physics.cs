// Stand-in for Unity's physics (UnityEngine): colliders, Rigidbody and WheelCollider holding values (no
// dynamics), the queries Raycast/Linecast/SphereCast against sphere, box and capsule colliders, and the
// per-frame trigger and collision enter/exit messages of overlapping colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public class Collider : Behaviour
    {
        static int s_next;
        [NonSerialized] internal int m_id = ++s_next;
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    /// <summary>A capsule collider along the object's up axis; it is not moved by this stand-in.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public float mass = 1f, drag, maxAngularVelocity = 7f;
        public bool freezeRotation;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it adds a force at that world point and
        /// so changes both velocity and angularVelocity in the next physics step.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) { }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it applies the torque about the body's
        /// local axes and so changes angularVelocity.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque) { }
    }

    [Serializable]
    public struct JointSpring { public float spring, damper, targetPosition; }

    [Serializable]
    public struct WheelFrictionCurve { public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness; }

    public struct WheelHit
    {
        public Vector3 point;
        public float force, forwardSlip, sidewaysSlip;
    }

    /// <summary>Holds its values; rpm follows the body's velocity along the wheel's forward; the ground hit is set by the host.</summary>
    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, suspensionDistance = 0.3f, forceAppPointDistance, mass = 20f, wheelDampingRate = 0.25f;
        /// <summary>
        /// No code in this file reads motorTorque, brakeTorque or steerAngle, whereas in Unity they
        /// drive, brake and steer the wheel.
        /// </summary>
        public float motorTorque, brakeTorque, steerAngle;
        public JointSpring suspensionSpring;
        public WheelFrictionCurve forwardFriction, sidewaysFriction;
        public float rpm { get { var rb = attachedRigidbody; return rb == null ? 0f : 60f * Vector3.Dot(rb.velocity, transform.forward) / (2f * Mathf.PI * radius); } }
        [NonSerialized] public bool m_grounded;
        [NonSerialized] public WheelHit m_groundHit;

        public bool GetGroundHit(out WheelHit hit) { hit = m_grounded ? m_groundHit : default(WheelHit); return m_grounded; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
        /// <summary>The attached Rigidbody's transform when there is one, else the collider's.</summary>
        public Transform transform { get { var rb = rigidbody; return rb != null ? rb.transform : collider == null ? null : collider.transform; } }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Collider thisCollider, otherCollider;
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<Tuple<Collider, Collider>> s_contacts = new HashSet<Tuple<Collider, Collider>>();

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q) { return Cast(ray.origin, ray.direction, maxDistance, layerMask, q, 0f, out hit); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) { return Cast(ray.origin, ray.direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, 0f, out hit); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) { return Cast(origin, direction.normalized, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, 0f, out hit); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) { return Raycast(origin, direction, out hit, maxDistance, DefaultRaycastLayers); }
        public static bool Linecast(Vector3 start, Vector3 end) { return Linecast(start, end, DefaultRaycastLayers); }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) { RaycastHit h; return Cast(start, (end - start).normalized, (end - start).magnitude, layerMask, QueryTriggerInteraction.UseGlobal, 0f, out h); }
        public static bool SphereCast(Ray ray, float radius, float maxDistance) { RaycastHit h; return Cast(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal, radius, out h); }

        static IEnumerable<Collider> Colliders()
        {
            return Engine.Live<Collider>().Where(c => !(c is WheelCollider));
        }

        static float MaxAbs(float a, float b) { return Math.Max(Math.Abs(a), Math.Abs(b)); }

        /// <summary>A sphere or capsule collider as a segment and a radius in world space.</summary>
        static bool Segment(Collider c, out Vector3 a, out Vector3 b, out float r)
        {
            Transform t = c.transform;
            Vector3 s = t.lossyScale;
            if (c is SphereCollider sc)
            {
                a = b = t.TransformPoint(sc.center);
                r = sc.radius * Math.Max(Math.Abs(s.x), MaxAbs(s.y, s.z));
                return true;
            }
            if (c is CharacterController cc)
            {
                Vector3 mid = t.TransformPoint(cc.center);
                r = cc.radius * MaxAbs(s.x, s.z);
                float half = Math.Max(0f, cc.height * Math.Abs(s.y) / 2f - r);
                a = mid - t.up * half;
                b = mid + t.up * half;
                return true;
            }
            a = b = Vector3.zero;
            r = 0f;
            return false;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float d = Vector3.Dot(ab, ab);
            return d < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / d);
        }

        /// <summary>A ray that starts inside or on a collider's surface (within this margin) does not report it.</summary>
        const float Inside = 1e-4f;

        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), k = Vector3.Dot(oc, oc) - r * r, h = b * b - k;
            if (k <= Inside || h < 0f) return -1f;
            return -b - (float)Math.Sqrt(h);
        }

        static float RayCapsule(Vector3 o, Vector3 d, Vector3 pa, Vector3 pb, float r)
        {
            if ((o - ClosestOnSegment(pa, pb, o)).sqrMagnitude - r * r <= Inside) return -1f;
            float best = -1f;
            Vector3 ba = pb - pa, oa = o - pa;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float a = baba - bard * bard, b = baba * Vector3.Dot(d, oa) - baoa * bard, c = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
            if (baba > 1e-9f && a > 1e-9f && b * b - a * c >= 0f)
            {
                float t = (-b - (float)Math.Sqrt(b * b - a * c)) / a, y = baoa + t * bard;
                if (t >= 0f && y > 0f && y < baba) best = t;
            }
            foreach (var end in new[] { pa, pb })
            {
                float t = RaySphere(o, d, end, r);
                if (t >= 0f && (best < 0f || t < best)) best = t;
            }
            return best;
        }

        static float RayBox(BoxCollider box, Vector3 o, Vector3 d, float inflate, out Vector3 normal)
        {
            Transform t = box.transform;
            Vector3 s = t.lossyScale, lo = t.InverseTransformPoint(o), ld = t.InverseTransformVector(d);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            float sign = 1f;
            for (int i = 0; i < 3; i++)
            {
                float half = box.size[i] / 2f + inflate / Math.Abs(s[i]), min = box.center[i] - half, max = box.center[i] + half;
                if (Math.Abs(ld[i]) < 1e-9f)
                {
                    if (lo[i] < min || lo[i] > max) { normal = Vector3.zero; return -1f; }
                    continue;
                }
                float t1 = (min - lo[i]) / ld[i], t2 = (max - lo[i]) / ld[i];
                float s1 = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s1 = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s1; }
                tmax = Math.Min(tmax, t2);
            }
            Vector3 n = Vector3.zero;
            n[axis] = sign / s[axis];
            normal = t.TransformDirection(n).normalized;
            return tmin <= tmax && tmin > Inside ? tmin : -1f;
        }

        static bool Cast(Vector3 origin, Vector3 dir, float maxDistance, int mask, QueryTriggerInteraction q, float radius, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            float best = float.PositiveInfinity;
            foreach (var c in Colliders())
            {
                if (c.gameObject.layer < 0 || (mask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                Vector3 a, b, normal;
                float r, t;
                if (Segment(c, out a, out b, out r))
                {
                    t = RayCapsule(origin, dir, a, b, r + radius);
                    Vector3 p = origin + dir * t;
                    normal = (p - ClosestOnSegment(a, b, p)).normalized;
                }
                else if (c is BoxCollider box) t = RayBox(box, origin, dir, radius, out normal);
                else continue;
                if (t < 0f || t > maxDistance || t >= best) continue;
                best = t;
                hit = new RaycastHit { distance = t, point = origin + dir * t - normal * radius, normal = normal, collider = c };
            }
            return hit.collider != null;
        }

        // ---- overlaps

        static Vector3[] Corners(BoxCollider b)
        {
            var list = new Vector3[8];
            for (int i = 0; i < 8; i++)
                list[i] = b.transform.TransformPoint(b.center + Vector3.Scale(b.size / 2f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
            return list;
        }

        static Vector3 ClosestOnBox(BoxCollider b, Vector3 p)
        {
            Vector3 l = b.transform.InverseTransformPoint(p);
            for (int i = 0; i < 3; i++) l[i] = Mathf.Clamp(l[i], b.center[i] - b.size[i] / 2f, b.center[i] + b.size[i] / 2f);
            return b.transform.TransformPoint(l);
        }

        static bool Separated(Vector3[] p, Vector3[] q, Vector3 axis)
        {
            if (axis.sqrMagnitude < 1e-10f) return false;
            float pmin = float.MaxValue, pmax = float.MinValue, qmin = float.MaxValue, qmax = float.MinValue;
            foreach (var v in p) { float d = Vector3.Dot(v, axis); pmin = Math.Min(pmin, d); pmax = Math.Max(pmax, d); }
            foreach (var v in q) { float d = Vector3.Dot(v, axis); qmin = Math.Min(qmin, d); qmax = Math.Max(qmax, d); }
            return pmax < qmin || qmax < pmin;
        }

        static bool Overlap(Collider x, Collider y)
        {
            Vector3 a1, b1, a2, b2;
            float r1, r2;
            bool sx = Segment(x, out a1, out b1, out r1), sy = Segment(y, out a2, out b2, out r2);
            if (!sx && !sy)
            {
                BoxCollider bx = (BoxCollider)x, by = (BoxCollider)y;
                Vector3[] p = Corners(bx), q = Corners(by);
                var axes = new List<Vector3> { bx.transform.right, bx.transform.up, bx.transform.forward, by.transform.right, by.transform.up, by.transform.forward };
                for (int i = 0; i < 3; i++) for (int j = 3; j < 6; j++) axes.Add(Vector3.Cross(axes[i], axes[j]));
                return !axes.Any(ax => Separated(p, q, ax));
            }
            if (!sx) return Overlap(y, x);
            // A sphere's segment has both ends at one point, so its test is exact. A capsule's
            // segment is tested only at nine evenly spaced points, so a thin box or capsule
            // crossing between two samples can be missed, unlike Unity's exact overlap tests.
            for (int i = 0; i <= 8; i++)
            {
                Vector3 p = Vector3.Lerp(a1, b1, i / 8f);
                Vector3 other = sy ? ClosestOnSegment(a2, b2, p) : ClosestOnBox((BoxCollider)y, p);
                if ((p - other).magnitude <= r1 + (sy ? r2 : 0f)) return true;
            }
            return false;
        }

        static void Send(Collider self, Collider other, bool trigger, bool enter)
        {
            object arg = other;
            if (!trigger)
            {
                Rigidbody sr = self.attachedRigidbody, or = other.attachedRigidbody;
                // The Collision carries a single contact at the midpoint of the two transforms'
                // positions. Unity instead gives contact points that lie where the colliders'
                // surfaces touch.
                arg = new Collision
                {
                    collider = other,
                    relativeVelocity = (or != null ? or.velocity : Vector3.zero) - (sr != null ? sr.velocity : Vector3.zero),
                    contacts = new[] { new ContactPoint { thisCollider = self, otherCollider = other, point = (self.transform.position + other.transform.position) / 2f } }
                };
            }
            string name = (trigger ? "OnTrigger" : "OnCollision") + (enter ? "Enter" : "Exit");
            self.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Only Enter and Exit messages are produced here, unlike Unity, which also sends
        /// OnTriggerStay and OnCollisionStay on each step while a pair keeps overlapping.
        /// </summary>
        internal static void SendContacts()
        {
            var cols = Colliders().OrderBy(c => c.m_id).ToList();
            var now = new HashSet<Tuple<Collider, Collider>>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider x = cols[i], y = cols[j];
                    Rigidbody rx = x.attachedRigidbody, ry = y.attachedRigidbody;
                    if (rx != null && rx == ry) continue;
                    if (!x.isTrigger && !y.isTrigger && rx == null && ry == null) continue;
                    if (Overlap(x, y)) now.Add(Tuple.Create(x, y));
                }
            foreach (var pair in now.Where(p => !s_contacts.Contains(p)).ToList())
                Exchange(pair, true);
            foreach (var pair in s_contacts.Where(p => !now.Contains(p) && p.Item1 && p.Item2 && p.Item1.isActiveAndEnabled && p.Item2.isActiveAndEnabled).ToList())
                Exchange(pair, false);
            s_contacts = now;
        }

        static void Exchange(Tuple<Collider, Collider> pair, bool enter)
        {
            bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
            Send(pair.Item1, pair.Item2, trigger, enter);
            Send(pair.Item2, pair.Item1, trigger, enter);
        }

        internal static void Reset() { s_contacts.Clear(); }
    }
}
