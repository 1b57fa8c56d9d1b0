using System;

namespace Brinetor
{
    /// <summary>
    /// The material kinds. Arrays over materials are indexed by (int)Mats.Type.
    /// </summary>
    [Serializable]
    public class Mats
    {
        /// <summary>
        /// Saved by number. none must stay 0: loops start at 1 to skip it. ActionEquip walks from
        /// the top down, so elite armor comes before veteran armor.
        /// </summary>
        public enum Type
        {
            none,
            wood,
            stone,
            clay,
            water,
            woodenBat,
            bow,
            quiver,
            food,
            rags,
            waste,
            bandage,
            backpack,
            cart,
            truck,
            veteranArmor,
            rifle,
            ammoBox,
            eliteArmor,
            warhammer,
            granadeLauncher,
            shockBaton,
            explosives,
            raft,
            barge,
            baloon,
            zeppelin,
            tank,
            mech,
            gunboat,
            nuke,
        }

        /// <summary>
        /// The material a vehicle is stored as in a garage: its unit blueprint's matType
        /// (cart -> cart, truck -> truck; none for a vehicle that cannot be stored).
        /// </summary>
        public static Type VehicleToMat(Unit.Type vehicleType)
        {
            return UnitManager.instance.blueprints[(int)vehicleType].matType;
        }
    }
}
