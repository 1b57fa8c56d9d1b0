using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The view of the bugs on one tile, or of a giant (GiantObject).
    /// </summary>
    public class EnemyObject : MonoBehaviour, IPoolable
    {
        public bool isGiant;

        public ObjectPool objectPool { get; set; }

        public virtual void OnRequest()
        {
        }

        public virtual void OnReturn()
        {
        }
    }
}
