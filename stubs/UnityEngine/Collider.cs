// Stand-in for the Unity engine: Collider. It has no shape and takes part in no physics; it keeps its
// enabled state for the code that switches it.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>Without a shape the collider is a point at its transform's position.</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            return transform.position;
        }
    }
}
