using System;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The techs and their objectives. Whether a tech is unlocked lives in simData.tech, indexed
    /// by (int)TechType.
    /// </summary>
    public class Tech : MonoBehaviour
    {
        /// <summary>
        /// Saved by number (the simData.tech index). SimData unlocks 0 and 1 from the start, so
        /// none is always unlocked, and so is preTech, which the starting buildings depend on (a
        /// category shows only for buildings with a tech other than none).
        /// </summary>
        public enum TechType
        {
            none = 0,
            preTech = 1,
            digging = 2,
            liberateHouse,
            rags,
            introWaitForSecondAttack,
        }

        [Serializable]
        public class TechBlueprint
        {
            public TechType type;
            /// <summary>
            /// What unlocks the tech (an ObjectiveWait, for example).
            /// </summary>
            public MonoBehaviour objective;
        }

        public static Tech instance;

        /// <summary>
        /// In the order they unlock: simData.currentObjective is the index of the tech whose
        /// objective runs now.
        /// </summary>
        public TechBlueprint[] techs;

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            // An objective runs only while it is the current one.
            foreach (TechBlueprint tech in techs)
            {
                if (tech.objective != null)
                {
                    tech.objective.enabled = false;
                }
            }
        }

        /// <summary>
        /// Walks the objectives in order. The current tech's progress is its objective's; once that
        /// is met the tech unlocks and the next objective starts. A tech with no objective unlocks
        /// as soon as its turn comes, and one already unlocked is passed over. With every tech
        /// unlocked by the game's setting, no objective runs.
        /// </summary>
        void Update()
        {
            if (SimManager.instance.sim == null)
            {
                return;
            }
            SimData simData = SimManager.instance.sim.simData;
            bool unlocked = false;
            while (!simData.allTechUnlocked && simData.currentObjective < techs.Length)
            {
                TechBlueprint tech = techs[simData.currentObjective];
                if (!simData.tech[(int)tech.type])
                {
                    float progress = 1f;
                    ObjectiveWait wait = tech.objective as ObjectiveWait;
                    if (wait != null)
                    {
                        progress = wait.Progress();
                    }
                    simData.techProgress[(int)tech.type] = progress;
                    if (progress < 1f)
                    {
                        break;
                    }
                    simData.tech[(int)tech.type] = true;
                    unlocked = true;
                }
                simData.currentObjective++;
            }
            for (int i = 0; i < techs.Length; i++)
            {
                if (techs[i].objective != null)
                {
                    techs[i].objective.enabled = !simData.allTechUnlocked && i == simData.currentObjective;
                }
            }
            // The construction menu shows its items by their techs.
            if (unlocked)
            {
                Construction.instance.FillConstructionMenu();
            }
        }

        public static bool TechUnlocked(TechType type)
        {
            SimData simData = SimManager.instance.sim.simData;
            return simData.allTechUnlocked || simData.tech[(int)type];
        }

        public bool TechIsUnlocked(TechType type)
        {
            return TechUnlocked(type);
        }

        /// <summary>
        /// Null when the tech has no entry.
        /// </summary>
        public TechBlueprint GetTech(TechType type)
        {
            foreach (TechBlueprint tech in techs)
            {
                if (tech.type == type)
                {
                    return tech;
                }
            }
            return null;
        }
    }
}
