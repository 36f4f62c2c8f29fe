// Stand-in for the Unity engine: box and capsule colliders with exact ray and segment queries.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        // Distance along the world ray (origin, unit direction) to where it enters this collider, or -1.
        internal virtual float Intersect(Vector3 origin, Vector3 direction)
        {
            // Any collider type that does not override this returns -1, so Physics casts never hit
            // it in this stub. Unity, by contrast, tests the shape of every enabled collider.
            return -1f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override float Intersect(Vector3 origin, Vector3 direction)
        {
            // The ray is mapped into the box's local space; the affine map keeps the ray parameter,
            // so the entry parameter is the world distance.
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(origin);
            Vector3 d = t.InverseTransformPoint(origin + direction) - o;
            Vector3 half = size * 0.5f;
            float[] ov = { o.x - center.x, o.y - center.y, o.z - center.z };
            float[] dv = { d.x, d.y, d.z };
            float[] hv = { System.Math.Abs(half.x), System.Math.Abs(half.y), System.Math.Abs(half.z) };
            double tMin = double.NegativeInfinity;
            double tMax = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(dv[i]) < 1e-12)
                {
                    if (ov[i] < -hv[i] || ov[i] > hv[i])
                    {
                        return -1f;
                    }
                    continue;
                }
                double t1 = (-hv[i] - ov[i]) / dv[i];
                double t2 = (hv[i] - ov[i]) / dv[i];
                if (t1 > t2)
                {
                    double tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                tMin = System.Math.Max(tMin, t1);
                tMax = System.Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return -1f;
                }
            }
            if (tMin < 0.0)
            {
                return -1f; // starts inside, or the box is behind
            }
            return (float)tMin;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        internal override float Intersect(Vector3 origin, Vector3 direction)
        {
            Transform t = transform;
            Vector3 scale = t.WorldScale();
            float r = radius * System.Math.Max(System.Math.Abs(scale.x), System.Math.Abs(scale.z));
            float halfSegment = System.Math.Max(0f, height * System.Math.Abs(scale.y) * 0.5f - r);
            Vector3 mid = t.TransformPoint(center);
            // The capsule axis is always the transform's local Y axis in this stub. Unity's
            // CapsuleCollider can also lie along X or Z through its direction property, which does
            // not exist here.
            Vector3 axis = t.rotation * Vector3.up;
            Vector3 a = mid - axis * halfSegment;
            Vector3 b = mid + axis * halfSegment;
            if (SegmentDistanceSq(origin, a, b) <= (double)r * r)
            {
                return -1f; // starts inside
            }
            double best = double.PositiveInfinity;
            // Side of the cylinder between the two end centres.
            Vector3 ba = b - a;
            Vector3 oa = origin - a;
            double baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12)
            {
                double bard = Vector3.Dot(ba, direction);
                double baoa = Vector3.Dot(ba, oa);
                double rdoa = Vector3.Dot(direction, oa);
                double oaoa = Vector3.Dot(oa, oa);
                double qa = baba - bard * bard;
                double qb = baba * rdoa - baoa * bard;
                double qc = baba * oaoa - baoa * baoa - (double)r * r * baba;
                double disc = qb * qb - qa * qc;
                if (qa > 1e-12 && disc >= 0.0)
                {
                    double hit = (-qb - System.Math.Sqrt(disc)) / qa;
                    double along = baoa + hit * bard;
                    if (hit >= 0.0 && along > 0.0 && along < baba)
                    {
                        best = hit;
                    }
                }
            }
            best = System.Math.Min(best, SphereHit(origin, direction, a, r));
            best = System.Math.Min(best, SphereHit(origin, direction, b, r));
            return double.IsPositiveInfinity(best) ? -1f : (float)best;
        }

        private static double SphereHit(Vector3 origin, Vector3 direction, Vector3 c, float r)
        {
            Vector3 oc = origin - c;
            double b = Vector3.Dot(oc, direction);
            double cc = Vector3.Dot(oc, oc) - (double)r * r;
            double disc = b * b - cc;
            if (disc < 0.0)
            {
                return double.PositiveInfinity;
            }
            double hit = -b - System.Math.Sqrt(disc);
            return hit >= 0.0 ? hit : double.PositiveInfinity;
        }

        private static double SegmentDistanceSq(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            double len = Vector3.Dot(ab, ab);
            double s = len > 1e-12 ? Vector3.Dot(p - a, ab) / len : 0.0;
            s = System.Math.Max(0.0, System.Math.Min(1.0, s));
            Vector3 q = a + ab * (float)s;
            return Vector3.Dot(p - q, p - q);
        }
    }

    public struct Ray
    {
        private Vector3 rayOrigin;
        private Vector3 rayDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            rayOrigin = origin;
            rayDirection = direction.normalized;
        }

        public Vector3 origin
        {
            get { return rayOrigin; }
            set { rayOrigin = value; }
        }

        public Vector3 direction
        {
            get { return rayDirection; }
            set { rayDirection = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return rayOrigin + rayDirection * distance;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }

        public Transform transform
        {
            get { return (object)collider == null ? null : collider.transform; }
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction.normalized, maxDistance, layerMask, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            Vector3 delta = end - start;
            float length = delta.magnitude;
            if (length < 1e-6f)
            {
                hitInfo = new RaycastHit();
                return false;
            }
            return Cast(start, delta / length, length, layerMask, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            RaycastHit hit;
            return Linecast(start, end, out hit, layerMask);
        }

        private static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (direction.sqrMagnitude == 0f)
            {
                return false;
            }
            float best = float.PositiveInfinity;
            Collider bestCollider = null;
            foreach (GameObject g in Engine.Objects)
            {
                if (g.destroyed || (layerMask & (1 << g.layer)) == 0 || !g.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in g.components)
                {
                    Collider col = c as Collider;
                    if ((object)col == null || col.destroyed || !col.enabled)
                    {
                        continue;
                    }
                    float d = col.Intersect(origin, direction);
                    if (d >= 0f && d <= maxDistance && d < best)
                    {
                        best = d;
                        bestCollider = col;
                    }
                }
            }
            if ((object)bestCollider == null)
            {
                return false;
            }
            hitInfo.distance = best;
            hitInfo.point = origin + direction * best;
            hitInfo.collider = bestCollider;
            return true;
        }
    }
}
