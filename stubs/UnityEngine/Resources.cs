// Stand-in for the Unity engine: Resources. There are no loaded assets to free, so unloading does nothing.
namespace UnityEngine
{
    public static class Resources
    {
        public static void UnloadUnusedAssets()
        {
        }
    }
}
