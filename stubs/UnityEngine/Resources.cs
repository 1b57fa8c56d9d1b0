// Stand-in for the Unity engine: Resources. There are no loaded assets to free, so unloading only counts.
namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>How often unused assets were unloaded (for tests).</summary>
        public static int unloadCount;

        public static void UnloadUnusedAssets()
        {
            unloadCount++;
        }
    }
}
