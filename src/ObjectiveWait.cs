using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// An objective met by waiting: timer counts the time waited. Sim saves and restores it
    /// (simData.introTimer).
    /// </summary>
    public class ObjectiveWait : MonoBehaviour
    {
        public float timer;
    }
}
