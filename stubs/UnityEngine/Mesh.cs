// Stand-in for the Unity engine: Mesh and MeshFilter. A mesh is an opaque asset here; the filter holds one.
namespace UnityEngine
{
    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }
}
