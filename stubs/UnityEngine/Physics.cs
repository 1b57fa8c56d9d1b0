// Stand-in for the Unity engine: Physics and RaycastHit. The stand-in has no physics scene, so every
// cast finds nothing.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider;

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }

    public static class Physics
    {
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask)
        {
            return new RaycastHit[0];
        }
    }
}
