// Stand-in for the Unity engine: Sprite, an opaque image asset.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
