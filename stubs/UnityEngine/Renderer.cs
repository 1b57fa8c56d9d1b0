// Stand-in for the Unity engine: Renderer, MeshRenderer and SpriteRenderer. They hold their material,
// sprite and property block and draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        /// <summary>Copies this renderer's property values into properties.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(block);
        }

        /// <summary>Replaces this renderer's property values with a copy of properties.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }
}
