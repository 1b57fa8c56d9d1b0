using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// An objective met by waiting: while it is the current objective (enabled by Tech), timer
    /// counts the sim seconds that pass, none while the game is paused. Sim saves and restores it
    /// (simData.introTimer).
    /// </summary>
    public class ObjectiveWait : MonoBehaviour
    {
        // Seconds to wait.
        public float waitTime;
        public float timer;

        // After SimManager's Update has set this frame's sim seconds.
        void LateUpdate()
        {
            timer += SimManager.DeltaTime;
        }

        /// <summary>
        /// The share of the wait gone by, from 0 to 1 (met).
        /// </summary>
        public float Progress()
        {
            if (waitTime <= 0f)
            {
                return 1f;
            }
            return Mathf.Clamp01(timer / waitTime);
        }
    }
}
