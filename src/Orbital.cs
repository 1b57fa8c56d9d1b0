using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The orbital view: the planet seen from space, with SatView's markers on it.
    /// </summary>
    public class Orbital : MonoBehaviour
    {
        public static Orbital instance;

        /// <summary>
        /// Shader property of the rally and route lines: how often the dash texture repeats.
        /// </summary>
        public static readonly int rallyLineStretch = Shader.PropertyToID("_Stretch");

        public OrbitalCamera orbitalCamera;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// In the orbital view the rally tool runs in Update, as it does on the ground, so the click
        /// that sets a rally point is used up (SuspendClick) before Select's LateUpdate sees it.
        /// </summary>
        void Update()
        {
            if (SimManager.instance.sim != null && GameManager.instance.gameView == GameManager.GameView.orbital)
            {
                RallyPoint.instance.ShowOrbital();
            }
        }

        /// <summary>
        /// The buildings' rally lines and the route arrows are laid over the planet each frame,
        /// after the tools' and the camera's updates.
        /// </summary>
        void LateUpdate()
        {
            if (SimManager.instance.sim == null || GameManager.instance.gameView != GameManager.GameView.orbital)
            {
                return;
            }

            RallyPoints.instance.ShowOrbital();
            LongArrows.instance.ShowOrbital();
        }
    }
}
