// Stand-in for the Unity engine: UnityEngine.UI Image and RawImage, UI pictures that hold a sprite or a tint.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
    }
}
