// Stand-in for the Unity engine: UnityEngine.EventSystems EventSystem, the UI's input dispatcher (the
// stand-in's UI receives no pointer events).
namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
    }
}
