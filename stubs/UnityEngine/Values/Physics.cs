// Stand-in for UnityEngine.Physics, Ray, RaycastHit, QueryTriggerInteraction: casts against the active BoxColliders.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        public Vector3 origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }

        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + m_Direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
        public Vector3 point { get; set; }
    }

    public static class Physics
    {
        /// <summary>
        /// The stub ignores queryTriggerInteraction, and a ray that starts inside a box hits at
        /// distance 0, unlike Unity, which skips colliders containing the origin.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray.origin, ray.direction, Vector3.zero, Quaternion.identity, maxDistance, layerMask, out hit);

        /// <summary>
        /// The mask is -1, so the Ignore Raycast layer is hit too, unlike Unity's default layers
        /// for this overload.
        /// </summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hit, Quaternion orientation, float maxDistance) =>
            Cast(center, direction.normalized, halfExtents, orientation, maxDistance, -1, out hit);

        // Sweeps a box (zero size for a ray) and returns the nearest BoxCollider it meets.
        // Each target box is widened by the cast box's extent along the target's axes.
        static bool Cast(Vector3 origin, Vector3 dir, Vector3 half, Quaternion orient, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            float best = float.PositiveInfinity;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || !box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                Transform t = box.transform;
                Quaternion inv = Inverse(t.rotation);
                Vector3 scale = t.lossyScale;
                Vector3 boxHalf = Abs(Vector3.Scale(box.size, scale) * 0.5f);
                Vector3 boxCenter = t.position + t.rotation * Vector3.Scale(box.center, scale);
                Quaternion rel = inv * orient;
                Vector3 ax = rel * new Vector3(half.x, 0f, 0f), ay = rel * new Vector3(0f, half.y, 0f), az = rel * new Vector3(0f, 0f, half.z);
                Vector3 widen = Abs(ax) + Abs(ay) + Abs(az);
                Vector3 o = inv * (origin - boxCenter), d = inv * dir;
                if (Slab(o, d, boxHalf + widen, out float dist) && dist <= maxDistance && dist < best)
                {
                    best = dist;
                    // For a box cast, point is the cast box's centre at contact, not the point on
                    // the collider surface as in Unity.
                    hit = new RaycastHit { collider = box, distance = dist, point = origin + dir * dist };
                }
            }
            return best < float.PositiveInfinity;
        }

        // Ray against an origin-centred box; a start inside counts as a hit at 0.
        static bool Slab(Vector3 o, Vector3 d, Vector3 h, out float tmin)
        {
            tmin = 0f;
            float tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f) { if (Math.Abs(o[i]) > h[i]) return false; continue; }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            return true;
        }

        static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }
}
