/*
 * Keeps a unit working at its workplace building, one Advance per simulation step. Each step first
 * ends the action if the unit has lost its workplace, and hands off to construction while the
 * building is still being built. It then walks the unit to the building's move point for its
 * movement type and ends the action for radars with no progress and factories with nothing to
 * produce. For resource collectors whose storage is full, Export either makes the unit drop what
 * it carries or queues a pickup and a delivery to another storage, after which the work action
 * resumes.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionWork : ActionBuilding
    {
        public ActionWork(Unit unit, Building building)
        {
            this.type = Action.Type.work;
            this.unit = unit;
            this.building = building;
            buildingPoint = building.point;
        }
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            // Cleared every step; nothing in this method sets it back to true.
            playingSound = false;
            if (unit.GetWorkplace() == null)
            {
                Complete();
                return;
            }

            if ((building.status == Building.Status.underConstruction))
            {                             
                // The construct action goes to the front of the unit's action list while this work
                // action stays behind it, so the unit returns to work after building.
                unit.actions.Insert(0, new ActionConstruct(unit, building));
                return;
            }
            Point movePoint = building.MovePoint(unit.GetBlueprint().movementType);
            // No return after the move, so the radar, factory and storage checks below still run
            // while the unit walks.
            if (movePoint != null && unit.point != movePoint)
            {
                unit.InsertMoveTo(movePoint, ActionMoveTo.MovePriority.low, null, true);
            }

            // A radar whose progress is exactly zero ends the work.
            if (building.GetBlueprint().functionRadar && ((building as RadarBuilding).progress == 0))
            {
                Complete();
                return;
            }

            if (building.GetBlueprint().functionFactory)
            {
                FactoryBuilding factoryBuilding = building as FactoryBuilding;
                // The factory work ends only when no production is under way and the factory is
                // also not ready to start a new one.
                if (factoryBuilding.production <= 0 && !factoryBuilding.ReadyToProduce())
                {
                    Complete();
                    return;
                }
            }

            if (building.GetBlueprint().functionResourceCollector)
            {
                if ((building as StorageBuilding).storage.FullCapacity())
                {
                    // Exporting is triggered only when the storage is at full capacity; otherwise
                    // the unit simply keeps working.
                    Export(building.GetBlueprint().gatherResource);
                }
            }
        }

        /// <summary>
        /// Either empties the unit's hands and returns, or, when it carries nothing, looks for a
        /// storage within BuildingManager.routeReach that can take the material.
        /// </summary>
        private void Export(Mats.Type mat)
        {
            //small optimalization only when the unit stand and has no mats, it search for some buiding suitable for import, because idle unit doesnt have mats and when there is no import it is cpu inefficient
            if (unit.mats.TotalNumOfMats() != 0)
            {
                // Disposing takes this whole step; the storage is checked again on a later
                // Advance, when the unit carries nothing and the search below can run.
                unit.DisposeOfMats();                
                return;
            }            

            StorageBuilding destination = SimManager.instance.sim.areas.FindStorageToDeliverMat(building as StorageBuilding, mat, BuildingManager.routeReach);

            // With no destination found nothing is queued, and the full-storage check repeats on
            // the next step.
            if (destination != null)
            {                
                // Index 0 and then index 1 put the pickup ahead of the delivery, and both run
                // before this work action; both amounts are the unit's free capacity, read while
                // its mats are empty.
                unit.actions.Insert(0, new ActionDeliverMats(unit, building, ActionDeliverMats.DeliverDirection.fromBuilding, mat, unit.mats.TotalFreeCapacity()));
                unit.actions.Insert(1, new ActionDeliverMats(unit, destination, ActionDeliverMats.DeliverDirection.toBuilding, mat, unit.mats.TotalFreeCapacity()));
            }
        }

        public override string InfoText()
        {
            return Localize.Translate("work in") + " " + BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular();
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
