// Stand-in for the Unity engine: UnityEngine.Rendering.Universal UniversalRenderPipelineAsset, the render
// pipeline's settings asset; nothing is drawn.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : Object
    {
    }
}
