using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Owns the Sim and steps it: each step covers the sim time gathered since the last one, at the
    /// current game speed, and a new step starts only when the previous one has finished.
    /// </summary>
    public class SimManager : MonoBehaviour
    {
        public enum GameSpeed
        {
            pause,
            normal,
            fast,
        }

        public static SimManager instance;

        // Sim seconds that pass this frame: Time.deltaTime times the game speed's factor, 0 while paused.
        public static float DeltaTime;

        public Sim sim;

        public GameSpeed gameSpeed = GameSpeed.normal;

        // Sim seconds per real second at each game speed.
        public Dictionary<GameSpeed, float> gameSpeeds = new Dictionary<GameSpeed, float>()
        {
            { GameSpeed.pause, 0f },
            { GameSpeed.normal, 1f },
            { GameSpeed.fast, 3f },
        };

        // Real seconds between the starts of two steps. A slow step (Sim calls TooSlow) lengthens
        // it, so the views get frames without a running step; fast steps bring it back.
        static float minStepInterval = 0.1f;
        static float maxStepInterval = 1f;
        volatile float stepInterval = 0.1f;

        float sinceLastStep;
        float simTimeToStep;
        Task stepTask;

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            DeltaTime = Time.deltaTime * gameSpeeds[gameSpeed];

            if (sim == null)
                return;

            simTimeToStep += DeltaTime;
            sinceLastStep += Time.deltaTime;

            // Nothing is stepped while paused.
            if (simTimeToStep <= 0f || sinceLastStep < stepInterval)
                return;
            if (SimIsRunning() || (stepTask != null && !stepTask.IsCompleted))
                return;

            float stepTime = simTimeToStep;
            simTimeToStep = 0f;
            sinceLastStep = 0f;
            stepTask = sim.Step(stepTime);
        }

        void OnDestroy()
        {
            if (sim != null)
            {
                sim.StopStep();
                sim.Cleanup();
            }
        }

        // The speed buttons: 0 pause, 1 normal, 2 fast.
        public void SetGameSpeed(int speed)
        {
            gameSpeed = (GameSpeed)speed;
        }

        public bool SimIsLoaded()
        {
            return sim != null;
        }

        /// <summary>
        /// True while a step runs on its worker thread; views read the sim's lists only when false.
        /// </summary>
        public bool SimIsRunning()
        {
            return sim != null && sim.SimIsRunning();
        }

        // Called from the step's worker thread at the end of a step.
        public void TooSlow()
        {
            stepInterval = Mathf.Min(stepInterval * 1.25f, maxStepInterval);
        }

        // Called from the step's worker thread at the end of a step.
        public void TooFast()
        {
            stepInterval = Mathf.Max(stepInterval * 0.9f, minStepInterval);
        }
    }
}
