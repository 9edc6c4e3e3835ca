// Stand-in for Unity's physics module (UnityEngine.PhysicsModule). There is no physics scene here,
// so a ray hits nothing.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { Ignore = 1 }

    public struct RaycastHit
    {
        public float distance { get; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            return false;
        }
    }
}
