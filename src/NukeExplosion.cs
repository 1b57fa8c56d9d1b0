/*
 * Plays a nuke blast once per request and then fades a full-screen tint. Other code sets the
 * static nukePoint, and the next Update consumes it: it plays a sound, spawns an orbital boom when
 * in orbital view, starts the nukeTime countdown and clears the request. While the countdown runs,
 * the RawImage is tinted by the gradient in ground view and hidden in other views.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class NukeExplosion : MonoBehaviour
    {
        public static NukeExplosion instance;
        public float duration = 10;
        /// <summary>
        /// A non-null value is a pending blast. It is handled once by the next Update and then
        /// reset to null.
        /// </summary>
        public static Point nukePoint;
        public static float nukeTime = 0;
        public Gradient gradient;
        public RawImage screen;

        void Start()
        {
            instance = this;
        }

        void Update()
        {
            if(nukePoint != null)
            {
                nukeTime = duration;
                Sound.instance.PlayInterface(10);
                var nukeVec = Orbital.instance.orbitalCamera.PointToSurfaceVec(nukePoint, 4);
                if(GameManager.instance.gameView == GameManager.GameView.orbital)
                    SFXManager.instance.nukeBooms.Request(SatView.instance.nukeBoomMaster ,nukeVec);
                // In ground view, a blast whose Point.SquareDist from the camera's screen centre
                // exceeds 300 gets no flash, because zeroing nukeTime skips the countdown.
                if(
                    GameManager.instance.gameView == GameManager.GameView.ground
                    && Point.SquareDist(Ground.instance.groundCam.ScreenCenter(), nukePoint) > 300
                )
                {
                    screen.gameObject.SetActive(false);
                    nukeTime = 0;
                }
                nukePoint = null;
            }

            if(nukeTime > 0)
            {
                nukeTime -= Time.deltaTime;
                if(GameManager.instance.gameView == GameManager.GameView.ground)
                {
                    screen.gameObject.SetActive(true);
                    // The gradient is sampled from 1 at the blast down to 0. For example, duration
                    // 10 with 5 s left samples 0.5.
                    screen.color = gradient.Evaluate(nukeTime/duration);
                }
                else screen.gameObject.SetActive(false);

                // The last frame can overshoot below zero, so the timer is clamped and the overlay
                // is hidden.
                if(nukeTime < 0)
                {
                    nukeTime = 0;
                    screen.gameObject.SetActive(false);
                }
            }
        }
    }
}
