// Stand-in for the Unity engine: UnityEngine.UI Graphic, the base of the UI's visible parts. It keeps
// its colour and draws nothing.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }
}
