/*
 * Defines the base unit action: a serializable record of an action kind and its unit, with virtual
 * hooks that subclasses override. Advance runs one simulation step. IsStillValid reports whether
 * the action can still run. Complete hands the action back to its unit. BeforeSave and AfterLoad
 * bracket saving and loading. Two static switches classify every action type: whether a unit busy
 * with it is kept from healing, and whether it stops when attacked. Subclass overrides call the
 * base hook and add their own checks.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class Action
    {
        public enum Type
        {
            moveTo,
            liberate,
            construct,
            deliverMats,
            work,
            _available,
            equip,
            fightMelee,
            die,
            supplyHouse,
            collectRag,
            fightRanged,
            supplyAmmo,
            heal,
            inHospital,
            gatherResource,
            drive,
            none,
            pickupVehicle,
            deploy,
            fightGiant,
            follow,
            gatherResourceFree,
            getRepairs,
            waterField,
            harvestField,
            transfer,
            getHealing,
            fireCannon,
            foundBuilding,
            boardSpaceShuttle,
            returnVehicle,
            pickupContainer
        }
        /// <summary>
        /// Each subclass constructor sets this field. The static tables below switch on it, and
        /// ActionConstruct finds construct actions by checking it before casting.
        /// </summary>
        public Type type;
        /// <summary>
        /// Not serialized, so a loaded action has no unit until one is assigned. Complete checks it
        /// for null.
        /// </summary>
        [System.NonSerialized]
        public Unit unit;
        /// <summary>
        /// Not serialized. ActionConstruct clears it at the start of each step and sets it only on
        /// steps that repair or deliver.
        /// </summary>
        [System.NonSerialized]
        public bool playingSound;

        public static bool DontHealMe(Action.Type whileInAction)
        {
            switch (whileInAction)
            {
                case Action.Type.moveTo:
                case Action.Type.liberate:
                case Action.Type.construct:
                case Action.Type.deliverMats:
                case Action.Type._available:
                case Action.Type.equip:
                case Action.Type.die:
                case Action.Type.supplyHouse:
                case Action.Type.collectRag:
                case Action.Type.supplyAmmo:
                case Action.Type.heal:
                case Action.Type.inHospital:
                case Action.Type.gatherResource:
                case Action.Type.drive:
                case Action.Type.pickupVehicle:
                case Action.Type.follow:
                case Action.Type.gatherResourceFree:
                case Action.Type.getRepairs:
                case Action.Type.waterField:
                case Action.Type.harvestField:
                case Action.Type.getHealing:
                    return true;
                case Action.Type.work:
                case Action.Type.fightMelee:
                case Action.Type.fightRanged:
                case Action.Type.none:
                case Action.Type.fightGiant:
                case Action.Type.fireCannon: return false;
                default:
                    Debug.Log("todo " + whileInAction.ToString());
                    return true;
            }
        }

        //false if can go on, true if stop
        public static bool StopUnderAttack(Type whileInAction)
        {
            // Only construct, work, waterField and harvestField return true, meaning the unit
            // stops when attacked. Every listed break, and the default branch for unlisted types
            // such as boardSpaceShuttle or pickupContainer, falls through to the final false.
            switch (whileInAction)
            {
                case Action.Type.construct: return true;
                case Action.Type.work: return true;
                case Action.Type.waterField: return true;
                case Action.Type.harvestField: return true;
                case Action.Type.moveTo: break;
                case Action.Type.liberate: break;
                case Action.Type.deliverMats: break;
                case Action.Type._available: break;
                case Action.Type.equip: break;
                case Action.Type.fightMelee: break;
                case Action.Type.die: break;
                case Action.Type.supplyHouse: break;
                case Action.Type.collectRag: break;
                case Action.Type.fightRanged: break;
                case Action.Type.supplyAmmo: break;
                case Action.Type.heal: break;
                case Action.Type.inHospital: break;
                case Action.Type.gatherResource: break;
                case Action.Type.drive: break;
                case Action.Type.none: break;
                case Action.Type.pickupVehicle: break;
                case Action.Type.deploy: break;
                case Action.Type.fightGiant: break;
                case Action.Type.follow: break;
                case Action.Type.gatherResourceFree: break;
                case Action.Type.getRepairs: break;
                case Action.Type.transfer: break;
                case Action.Type.getHealing: break;
                case Action.Type.fireCannon: break;
                case Action.Type.foundBuilding: break;
                case Action.Type.returnVehicle: break;

                default: Debug.Log("todo " + whileInAction.ToString()); break;
            }
            return false;
        }



        /// <summary>
        /// The base step does nothing. Subclasses call it first and then run their own logic.
        /// </summary>
        public virtual void Advance(float stepTime)
        {
        }

        /// <summary>
        /// The base is always valid. Overrides reject their own cases first and then defer to this
        /// check.
        /// </summary>
        public virtual bool IsStillValid()
        {
            return true;
        }

        /// <summary>
        /// Passes the action to the unit's CompleteAction. With no unit set, nothing happens.
        /// </summary>
        public virtual void Complete()
        {
            if (unit != null)
            {
                unit.CompleteAction(this);
            }
        }

        /// <summary>
        /// Empty hook. ActionBuilding uses it to turn its live building reference into the saved
        /// point.
        /// </summary>
        public virtual void BeforeSave()
        {

        }
        /// <summary>
        /// Empty hook. ActionBuilding uses it to look the building up again from the saved point.
        /// </summary>
        public virtual void AfterLoad()
        {
            
        }

        /// <summary>
        /// The status text defaults to empty. Subclasses return a localized description.
        /// </summary>
        public virtual string InfoText()
        {
            return "";
        }
    }
}
