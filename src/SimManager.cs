using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using UnityEngine;

#pragma warning disable SYSLIB0011 // BinaryFormatter: the serializer the game's save data is written for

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

        // Sim seconds between two autosaves, which are written in turn over autosaveFiles files.
        public float autosaveInterval = 120f;
        public int autosaveFiles = 3;

        // The games the save and load menus asked for, written or read between two steps.
        string toSave;
        string toLoad;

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

            if (SimIsRunning() || (stepTask != null && !stepTask.IsCompleted))
                return;
            // Taken first, so a file that fails is not tried again each frame.
            string saveName = toSave, loadName = toLoad;
            toSave = null;
            toLoad = null;
            if (saveName != null)
                Save(saveName);
            if (loadName != null)
                Load(loadName);
            // Nothing is stepped while paused.
            if (simTimeToStep <= 0f || sinceLastStep < stepInterval)
                return;

            float stepTime = simTimeToStep;
            simTimeToStep = 0f;
            sinceLastStep = 0f;
            sim.simData.timeSinceAutoSaved += stepTime;
            if (sim.simData.timeSinceAutoSaved >= autosaveInterval)
            {
                sim.simData.timeSinceAutoSaved = 0f;
                sim.simData.lastAutosaveIndex = sim.simData.lastAutosaveIndex % autosaveFiles + 1;
                Save("Autosave" + sim.simData.lastAutosaveIndex);
            }
            stepTask = sim.Step(stepTime);
        }

        /// <summary>
        /// The save menu's button: the running game is written to the named file between two steps.
        /// </summary>
        public void SaveGame(string name)
        {
            toSave = name;
        }

        /// <summary>
        /// The load menu's button: the named game takes the running game's place between two steps.
        /// </summary>
        public void LoadGame(string name)
        {
            toLoad = name;
        }

        static string SavePath(string name)
        {
            return PathsAndDirs.DataPath() + name + ".sav";
        }

        void Save(string name)
        {
            sim.PrepareSave();
            using (FileStream stream = File.Create(SavePath(name)))
            {
                new BinaryFormatter().Serialize(stream, sim.simData);
            }
        }

        /// <summary>
        /// The old game's views and selection are cleared; the spawners give the loaded game's
        /// units, buildings and enemies theirs.
        /// </summary>
        void Load(string name)
        {
            SimData data;
            using (FileStream stream = File.OpenRead(SavePath(name)))
            {
                data = (SimData)new BinaryFormatter().Deserialize(stream);
            }
            SatView.instance.Clear();
            RallyPoints.instance.Clear();
            LongArrows.instance.Clear();
            Ground.instance.unitSpawner.Clear();
            Select.instance.ClearUnitSelection();
            Select.instance.selectedBuilding = null;
            sim.Cleanup();
            sim = new Sim();
            sim.simData = data;
            sim.AfterLoad();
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
