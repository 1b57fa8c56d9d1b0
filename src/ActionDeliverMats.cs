/*
 * Walks a unit to a building's move point and makes one transfer there. In fromBuilding mode, the
 * listed amounts move from storage to the unit. In toBuilding mode, they move from the unit to
 * storage. The action completes after that single transfer. A nuke pickup instead creates a nuke
 * unit seated in the vehicle. A pickup at a firingRange or fittingStation also equips matching
 * crew. IsStillValid rejects closed or broken buildings, non-storage buildings, targets that are
 * full or out of stock, and empty orders.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionDeliverMats : ActionBuilding
    {
        public enum DeliverDirection { fromBuilding, toBuilding }
        /// <summary>
        /// Both constructors set the direction. For fromBuilding the unit takes from storage, and
        /// for toBuilding it gives to storage.
        /// </summary>
        public DeliverDirection deliverDirection;
        /// <summary>
        /// Counts indexed by (int)Mats.Type, with one slot per material type. Zero means that type
        /// is not part of the order.
        /// </summary>
        public int[] amounts;

        /// <summary>
        /// Not saved, so it restarts at 0 after loading. IsStillValid adds one for each ordered
        /// type out of stock on each fromBuilding check. For example, two empty types add 2 per
        /// check and pass 20 on the eleventh check.
        /// </summary>
        [System.NonSerialized]
        int givup;

        public ActionDeliverMats(Unit unit, Building building, DeliverDirection direction, int[] amounts)
        {
            this.type = Action.Type.deliverMats;
            this.unit = unit;
            this.building = building;
            this.deliverDirection = direction;
            // Keeps the caller's array itself rather than a copy.
            this.amounts = amounts;
            this.buildingPoint = building.point;
            this.givup = 0;
            
        }

        public ActionDeliverMats(Unit unit, Building building, DeliverDirection direction, Mats.Type matType, int amount)
        {
            this.type = Action.Type.deliverMats;
            this.unit = unit;
            this.building = building;
            this.deliverDirection = direction;
            // Builds an order for a single material type, with every other slot left at zero.
            amounts = new int[MatManager.NumOfMatTypes()];
            amounts[(int)matType] = amount;
            this.buildingPoint = building.point;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);           
            // The building has left the sim: the base completed this action.
            if (!base.IsStillValid())
            {
                return;
            }

            // The move point depends on the unit's movement type.
            Point p = building.MovePoint(unit.GetBlueprint().movementType);
            if (p == null)//building is gone
            {
                base.Complete();
                return;
            }

            if (unit.point != p)
            {                
                // A delivery with empty hands ends before walking, since nothing could be handed
                // over.
                if (deliverDirection == DeliverDirection.toBuilding)
                {
                    if (unit.mats.TotalNumOfMats() == 0)
                    {
                        base.Complete();
                        return;
                    }
                }
                unit.InsertMoveTo(p, ActionMoveTo.MovePriority.low, 0.4f, this, true);
                return;
            }

            // Only storage buildings can take part in a transfer, so any other building ends the
            // action after a log line.
            StorageBuilding storageBuilding = building as StorageBuilding;
            if (storageBuilding == null)
            {
                base.Complete();
                Debug.Log("no storage");
                return;
            }

            if (deliverDirection == DeliverDirection.fromBuilding)//take from storage building
            {
                for (int i = 0; i < amounts.Length; i++)
                {
                    // Removes at most one nuke per visit, whatever the ordered amount. The
                    // continue skips the normal transfer for that slot.
                    if (amounts[i] > 0 && i == (int)Mats.Type.nuke)
                    {
                        // The nuke is made here: it comes out as a unit riding the vehicle,
                        // seated at once, since a nuke cannot move to board it.
                        if (storageBuilding.storage.RemoveMats(Mats.Type.nuke, 1) == 1)
                        {
                            Unit nuke = UnitManager.instance.AddUnitInVehicle(Unit.Type.nuke, unit.point, null, unit);
                            ActionDrive drive = new ActionDrive(nuke, unit);
                            drive.isSeated = true;
                            nuke.actions.Add(drive);
                        }
                        continue;
                    }
                    if (amounts[i] > 0)
                    {

                        MatContainer.TransferMats(storageBuilding.storage, unit.mats, (Mats.Type)i, amounts[i]);
                    }
                }
                // Equips the vehicle's crew. At a firingRange only crew with ranged damage are
                // equipped, and at a fittingStation only crew without it.
                if (unit.crew != null && unit.crew.Count > 0)
                {
                    foreach (Unit crew in unit.crew)
                    {
                        if (building.type == Building.Type.firingRange)
                        {
                            if (crew.RangedDamage(false) > 0)
                            {
                                ActionEquip.EquipUnit(crew, storageBuilding);
                            }
                        }
                        else if (building.type == Building.Type.fittingStation)
                        {
                            if (crew.RangedDamage(false) == 0)
                            {
                                ActionEquip.EquipUnit(crew, storageBuilding);
                            }
                        }
                    }
                }
                base.Complete();
                return;
            }
            else if (deliverDirection == DeliverDirection.toBuilding)//deliver to storage building
            {                
                // Each ordered type is moved from the unit into storage, and the action completes
                // below.
                for (int i = 0; i < amounts.Length; i++)
                {
                    if (amounts[i] > 0)
                    {
                        MatContainer.TransferMats(unit.mats, storageBuilding.storage, (Mats.Type)i, amounts[i]);
                    }
                }
            }

            base.Complete();
        }

        public override bool IsStillValid()
        {
            // Reads building.point directly, so the building reference must be set.
            if (!SimManager.instance.sim.simData.buildings.ContainsKey(building.point) || building.status != Building.Status.open || building.Health() == 0)
                return false;

            StorageBuilding storageBuilding = building as StorageBuilding;
            if (storageBuilding == null)
                return false;

            if (deliverDirection == DeliverDirection.toBuilding)
            {
                // A delivery is rejected if storage is completely full or if any ordered type has
                // no free room left.
                if (storageBuilding.storage.TotalFreeCapacity() == 0)
                {
                    return false;
                }
                for (int i = 0; i < amounts.Length; i++)
                {
                    if (amounts[i] > 0 && storageBuilding.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage) == 0)
                    {
                        return false;
                    }
                }
            }
            if (deliverDirection == DeliverDirection.fromBuilding)
            {                
                for (int i = 0; i < amounts.Length; i++)
                {                    
                    // Out-of-stock types only increase givup. They do not fail this call directly.
                    if (amounts[i] > 0 && storageBuilding.storage.NumOfMats(i, MatContainer.MatAmountParam.stored) == 0)
                    {
                        givup++;
                    }
                }
            }

            if (givup > 20)
            {
                return false;
            }

            // An order whose amounts add up to zero is rejected.
            int totalAmount = 0;
            for (int i = 0; i < amounts.Length; i++)
            {
                totalAmount += amounts[i];
            }
            if (totalAmount == 0)
                return false;

            return base.IsStillValid();
        }

        public override string InfoText()
        {
            string name = "";
            for (int i = 0; i < amounts.Length; i++)
            {
                // Each name gets a leading space, which fits the "pick up{0}" and "deliver{0}"
                // formats.
                if (amounts[i] > 0)                
                    name += " " + MatManager.instance.blueprints[i].TranslatedNameSingular();                
            }
            if (deliverDirection == DeliverDirection.fromBuilding)
            {
                return Localize.Translate("pick up{0} from {1}", name, BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular());
            }
            else if (deliverDirection == DeliverDirection.toBuilding)
            {
                return Localize.Translate("deliver{0} to {1}", name, BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular());
            }
            return "";
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }
    }
}
