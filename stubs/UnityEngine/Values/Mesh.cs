// Stand-in for UnityEngine.Mesh, MeshFilter and MeshCollider: hold the mesh reference; mesh colliders are not cast against.
namespace UnityEngine
{
    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }
}
