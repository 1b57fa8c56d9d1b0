using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The view of a giant; EnemySpawner sets giant.
    /// </summary>
    public class GiantObject : EnemyObject
    {
        public Giant giant;

        void Awake()
        {
            isGiant = true;
        }

        public override void OnReturn()
        {
            giant = null;
        }
    }
}
