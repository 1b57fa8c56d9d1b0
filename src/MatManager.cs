using System;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Holds the material blueprints, indexed by (int)Mats.Type, and the pool of boxes that
    /// carrying units show.
    /// </summary>
    public class MatManager : MonoBehaviour
    {
        public static MatManager instance;

        /// <summary>
        /// Search radius for gathering a resource on the way (construction, factory wood).
        /// </summary>
        public static int resourceSearchDistance = 20;

        static readonly int numOfMatTypes = Enum.GetValues(typeof(Mats.Type)).Length;

        public MatBlueprint[] blueprints;
        /// <summary>
        /// The order materials are listed in menus; [0] is unused.
        /// </summary>
        public Mats.Type[] matOrder;
        public ObjectPool matBoxPool;

        void Awake()
        {
            instance = this;
        }

        public static int NumOfMatTypes()
        {
            return numOfMatTypes;
        }
    }
}
