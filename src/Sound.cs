using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Plays interface sounds, sound effects at a world position, and the units' voice lines. The
    /// stand-in has no audio, so nothing is heard; lastPlayed names the last sound asked for.
    /// </summary>
    public class Sound : MonoBehaviour
    {
        public enum SoundType
        {
            NONE,
            cannonFire,
            cuttingTree,
            hammerBuilding,
        }

        public static Sound instance;

        public string lastPlayed;

        void Awake()
        {
            instance = this;
        }

        // Interface sound by index (6 building placed, 9 rally point set, 10 nuke).
        public void PlayInterface(int index)
        {
            lastPlayed = "interface " + index;
        }

        public void PlaySoundEffect(SoundType soundType, Vector3 position)
        {
            if (soundType == SoundType.NONE)
                return;
            lastPlayed = soundType.ToString();
        }

        public void PlayUnitConfirmation()
        {
            lastPlayed = "unitConfirmation";
        }

        // The confirmation of the units given the order; nobody answers for an empty list.
        public void PlayUnitConfirmation(List<Unit> units)
        {
            if (units.Count == 0)
                return;
            lastPlayed = "unitConfirmation";
        }

        public void PlayUnitMovement()
        {
            lastPlayed = "unitMovement";
        }

        public void PlayUnitSelection()
        {
            lastPlayed = "unitSelection";
        }
    }
}
