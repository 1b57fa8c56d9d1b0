// Stand-in for the Unity engine: UnityEngine.Rendering Volume, post-processing settings; nothing is drawn.
namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
    }
}
