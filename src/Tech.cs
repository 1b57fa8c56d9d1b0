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
        /// none is always unlocked; 1 is left free.
        /// </summary>
        public enum TechType
        {
            none = 0,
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

        public TechBlueprint[] techs;

        void Awake()
        {
            instance = this;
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
