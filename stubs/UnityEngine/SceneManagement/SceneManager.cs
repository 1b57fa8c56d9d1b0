// Stand-in for the Unity engine: UnityEngine.SceneManagement SceneManager. The stand-in has one scene,
// which the host builds in code.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
