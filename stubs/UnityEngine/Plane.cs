// Stand-in for the Unity engine: Plane, a plane through space given by its normal and its distance
// from the origin (points p on it satisfy Dot(normal, p) + distance = 0).
namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        /// <summary>Signed distance: positive on the side the normal points to.</summary>
        public float GetDistanceToPoint(Vector3 point)
        {
            return Vector3.Dot(normal, point) + distance;
        }

        /// <summary>True if the point lies on the side the normal points to.</summary>
        public bool GetSide(Vector3 point)
        {
            return Vector3.Dot(normal, point) + distance > 0;
        }
    }
}
