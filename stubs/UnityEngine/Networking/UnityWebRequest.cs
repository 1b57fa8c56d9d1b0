// Stand-in for the Unity engine: UnityEngine.Networking UnityWebRequest. The stand-in makes no web requests.
namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
    }
}
