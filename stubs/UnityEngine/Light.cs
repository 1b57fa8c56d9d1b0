// Stand-in for the Unity engine: Light, a behaviour that lights nothing and keeps its enabled state.
namespace UnityEngine
{
    public class Light : Behaviour
    {
    }
}
