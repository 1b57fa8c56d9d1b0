// Stand-in for the engine's pathfinding package: Seeker, a path-request component. The game finds its
// paths with its own pathfinders, so this holds nothing.
namespace Pathfinding
{
    public class Seeker : UnityEngine.MonoBehaviour
    {
    }
}
