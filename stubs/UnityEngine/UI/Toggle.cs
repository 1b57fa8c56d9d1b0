// Stand-in for the Unity engine: UnityEngine.UI Toggle, an on/off switch of the UI holding its state.
namespace UnityEngine.UI
{
    public class Toggle : Behaviour
    {
        public bool isOn;
    }
}
