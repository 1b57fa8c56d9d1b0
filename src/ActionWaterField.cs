/*
 * Lets a unit water a field building. The constructor claims the field by writing the unit's ID
 * into its farmerID. Each Advance walks the unit onto the field if it is elsewhere; otherwise it
 * spends one water from the unit's mats and adds the step time to the field's growth, which counts
 * up towards zero. Complete clears farmerID back to -1, and IsStillValid drops the action once
 * growth is non-negative or another unit has claimed the field.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionWaterField : ActionBuilding
    {
        [System.NonSerialized]
        public static float wateringTime = 5f;

        public ActionWaterField(Unit unit, Building building)
        {
            this.type = Action.Type.waterField;
            this.unit = unit;
            this.building = building;
            buildingPoint = building.point;

            FieldBuilding field = building as FieldBuilding;

            // Records this unit as the field's farmer; IsStillValid compares against this ID, so a
            // later claim by another unit invalidates this action.
            field.farmerID = unit.ID;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            // Any status other than open, such as a field under construction, ends the watering.
            if (building.status != Building.Status.open)
            {
                Complete();
                return;
            }

            if (unit.point != building.point)
            {
                // The unit is sent to the field's point and no water is spent this step; watering
                // resumes on a later Advance once the unit stands on that point.
                unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, 0.4f, this, true);
                return;
            }
            // One water is removed per Advance call, whatever the length of stepTime.
            unit.mats.RemoveMats(Mats.Type.water, 1);
            FieldBuilding field = building as FieldBuilding;
            field.growth += stepTime;

            // Growth is clamped so overshoot is discarded: growth -1 with stepTime 3 gives 2,
            // which is reset to 0 and the action completes.
            if (field.growth >= 0)
            {
                field.growth = 0;
                Complete();
                return;
            }
        }

        public override string InfoText()
        {
            return Localize.Translate("water field");
        }
        public override void AfterLoad()
        {
            base.AfterLoad();

        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }

        /// <summary>
        /// Returns false once the field no longer needs water (growth at or above zero) or its
        /// farmerID names a different unit; otherwise the base checks decide.
        /// </summary>
        public override bool IsStillValid()
        {
            if ((building as FieldBuilding).growth >= 0)
                return false;

            if (unit.ID != (building as FieldBuilding).farmerID)
                return false;
            return base.IsStillValid();
        }

        /// <summary>
        /// Releases the field's claim before the base completion runs, so another unit can water it
        /// later.
        /// </summary>
        public override void Complete()
        {
            (building as FieldBuilding).farmerID = -1;
            base.Complete();
        }
    }
}
