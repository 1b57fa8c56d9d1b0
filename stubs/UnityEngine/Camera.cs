// Stand-in for the Unity engine: Camera and Screen. The stand-in's screen maps one pixel to one world
// unit with the screen centre on the camera's position: a screen point lies on the camera's own
// right/up plane and its ray runs along the camera's forward (straight down for a camera turned down).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public class Camera : Behaviour
    {
        /// <summary>The ray through a screen point given in pixels, (0, 0) the bottom left corner.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            Vector3 origin = t.position + t.right * (pos.x - Screen.width * 0.5f) + t.up * (pos.y - Screen.height * 0.5f);
            return new Ray(origin, t.forward);
        }

        /// <summary>The ray through a viewport point, (0, 0) the bottom left and (1, 1) the top right corner.</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            return ScreenPointToRay(new Vector3(pos.x * Screen.width, pos.y * Screen.height, pos.z));
        }
    }
}
