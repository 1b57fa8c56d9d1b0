// Stand-in for the Steam platform service: the game reports its achievements here. Nothing is sent
// anywhere; each achievement is recorded and logged once.
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    public class SteamIntegration : MonoBehaviour
    {
        public static SteamIntegration instance;
        public readonly HashSet<string> unlocked = new HashSet<string>();

        void Awake()
        {
            instance = this;
        }

        public void UnlockAchievement(string id)
        {
            lock (unlocked)
            {
                if (unlocked.Add(id)) Debug.Log("Achievement unlocked: " + id);
            }
        }
    }
}
