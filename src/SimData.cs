/*
 * Serializable container for the whole simulation state of one game: buildings, houses and diffs
 * keyed by point, units keyed by ID, enemies, giants, hive tentacles, tech flags, view data and
 * running statistics. Sim advances it each tick and fills its view and timer fields in PrepareSave
 * before a save, then reads them back in AfterLoad. The constructor sets up empty collections and
 * unlocks the first two tech entries.
 */
using System;
using System.Collections.Generic;


namespace Brinetor
{
    [Serializable]
    public class SimData
    {
        /// <summary>
        /// Size of the tech and techProgress arrays, so tech indices must stay below this value.
        /// </summary>
        public static int numOfTechLimit = 300;

        /// <summary>
        /// Advanced by Sim.AdvanceTime by stepTime times the sim's timeMultiplier.
        /// </summary>
        public DateTime dateTime;
        // View
        public GameManager.GameView gameView;
        /// <summary>
        /// Camera target position of whichever view was active at save; AfterLoad restores it to
        /// that same view's camera.
        /// </summary>
        public float camPosX;
        public float camPosY;
        public float camPosZ;
        public int zoomLevel;
        public Point startPoint; // Quick dev solution

        // Basic layer: buildings
        public Dictionary<Point, Building> buildings;

        // Basic layer: units
        public Dictionary<int, Unit> units;

        // Basic house dots on the basic layer
        public Dictionary<Point, House> houses;

        // Basic refresh areas
        public Dictionary<Point, Diff> diffs;

        // Basic horde of enemies
        public Dictionary<Point, float[]> enemies;

        // Additional continuous but "infrequent" data

        // Bug Attacks
        public List<BugAttack> bugAttacks;

        // Giant monsters
        public List<Giant> giants;

        // Next unit ID
        public int lastUnitID;

        // Tech available?
        public bool[] tech;
        /// <summary>
        /// Indexed in parallel with tech; the constructor sets 1.0 for the entries it unlocks.
        /// </summary>
        public float[] techProgress;

        // Unlocked by default
        public bool allTechUnlocked;

        // Balance
        public float[] bugsKilled;

        // Intro
        public bool isIntro;
        /// <summary>
        /// Copied from the wait objective of the intro tech in PrepareSave and written back in
        /// AfterLoad.
        /// </summary>
        public float introTimer;

        // Current Objective
        public int currentObjective;

        // Unit grouping
        public List<int>[] selectGroups;

        // initial areas
        public List<AreaPoint> spawnedAreas;

        // Skip start
        public bool startSelection;

        // Hive
        public Dictionary<Point, Tentacle> hive;
        public Point motherPoint; // Quick solution

        /// <summary>
        /// Set by Sim.DetonateNuke.
        /// </summary>
        public bool nukeFired;

        /// <summary>
        /// One count per Giant.Type value; AfterLoad replaces it with a zeroed array when it is
        /// missing or shorter than that enum.
        /// </summary>
        public int[] giantsKilled;

        public int buildingsBuilt;
        public int buildingsDestroyed;

        public int hivesKilled;

        public int unitsBorn;
        public int unitsDestroyed;

        public int vehiclesBorn;
        public int vehiclesDestroyed;

        /// <summary>
        /// Seconds of raw step time added up by Sim.AdvanceTime, without the time multiplier.
        /// </summary>
        public float timePlayed;

        public float timeSinceAutoSaved;
        public int lastAutosaveIndex;

        // Achievements
        public int arrowsShot;
        public int bulletsShot;
        public int granadesShot;

        public bool workerHired;

        public SimData()
        {
            this.buildings = new Dictionary<Point, Building>();
            this.units = new Dictionary<int, Unit>();
            this.houses = new Dictionary<Point, House>();
            this.diffs = new Dictionary<Point, Diff>();
            this.enemies = new Dictionary<Point, float[]>();
            this.bugAttacks = new List<BugAttack>();
            this.giants = new List<Giant>();
            tech = new bool[numOfTechLimit];
            techProgress = new float[numOfTechLimit];
            // Entries 0 and 1 start unlocked with full progress.
            for (int i = 0; i < 2; i++)
            {
                tech[i] = true;
                techProgress[i] = 1.0f; // Pre-Tech
            }
            // One kill count per enemy type, sized from EnemyManager.numOfEnemyTypes.
            this.bugsKilled = new float[EnemyManager.numOfEnemyTypes];
            this.giantsKilled = new int[Enum.GetValues(typeof(Giant.Type)).Length];
            this.spawnedAreas = new List<AreaPoint>();
            hive = new Dictionary<Point, Tentacle>();
            motherPoint = null;
            nukeFired = false;
            timeSinceAutoSaved = 0;
            lastAutosaveIndex = 0;
            workerHired = false;
            InitSelectGroups();
        }

        /// <summary>
        /// Replaces any existing groups with four empty lists of unit IDs; AfterLoad calls it when
        /// a loaded save has none.
        /// </summary>
        public void InitSelectGroups()
        {
            selectGroups = new List<int>[4];
            for (int i = 0; i < 4; i++)
            {
                selectGroups[i] = new List<int>();
            }
        }
    }
}
