using System;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Holds the blueprints of the items units equip. blueprints[0] must be the backpack: Unit
    /// reads its carryCapacity from there.
    /// </summary>
    public class EquipmentManager : MonoBehaviour
    {
        [Serializable]
        public class EquipmentBlueprint
        {
            public Mats.Type type;
            public float defense;
            public float meleeDamage;
            public float rangedDamage;
            public int rangedRange;
            public int carryCapacity;
            // In hand while fighting, and on the back otherwise.
            public Vector3 equipedPos;
            public Quaternion equipedRot;
            public Vector3 stowedPos;
            public Quaternion stowedRot;
        }

        public static EquipmentManager instance;

        public EquipmentBlueprint[] blueprints;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// The blueprint of that item; null when the item has none.
        /// </summary>
        public EquipmentBlueprint GetBlueprint(Mats.Type type)
        {
            foreach (EquipmentBlueprint blueprint in blueprints)
            {
                if (blueprint.type == type)
                {
                    return blueprint;
                }
            }
            return null;
        }

        /// <summary>
        /// The ammo mat a ranged weapon loads from; none for anything else.
        /// </summary>
        public static Mats.Type WeaponAmmo(Mats.Type weapon)
        {
            switch (weapon)
            {
                case Mats.Type.bow:
                    return Mats.Type.quiver;
                case Mats.Type.rifle:
                    return Mats.Type.ammoBox;
                case Mats.Type.granadeLauncher:
                    return Mats.Type.explosives;
            }
            return Mats.Type.none;
        }
    }
}
