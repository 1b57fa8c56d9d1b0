using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Satellite marker (a skull) of a bug attack, a giant or a hive.
    /// </summary>
    public class SatBugAttack : MonoBehaviour, IPoolable
    {
        public Point point;

        public ObjectPool objectPool { get; set; }

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
            point = null;
        }
    }
}
