// Stand-in for UnityEngine.Bounds (axis-aligned box).
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        /// <summary>
        /// Only the point overload here; Unity also has Encapsulate(Bounds).
        /// </summary>
        public void Encapsulate(Vector3 p)
        {
            Vector3 a = min, b = max;
            SetMinMax(new Vector3(System.Math.Min(a.x, p.x), System.Math.Min(a.y, p.y), System.Math.Min(a.z, p.z)),
                      new Vector3(System.Math.Max(b.x, p.x), System.Math.Max(b.y, p.y), System.Math.Max(b.z, p.z)));
        }
        public override string ToString() => $"Center: {center}, Extents: {extents}";
    }
}
