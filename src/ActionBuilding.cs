/*
 * Base for actions aimed at a building. It keeps a live building reference, which is not saved,
 * and the building's grid point, which is saved. The point is the key checked against the sim's
 * building table on every step and validity check. It is also used to find the building again
 * after loading.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionBuilding : Action
    {
        [System.NonSerialized]
        public Building building;
        public Point buildingPoint;

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);

            // Once the point is no longer in the sim's table, the action ends. Subclasses then see
            // IsStillValid fail and return early.
            if (!SimManager.instance.sim.simData.buildings.ContainsKey(buildingPoint))
            {
                Complete();
                return;
            }
        }

        public override void BeforeSave()
        {
            // A building not found on load stays null, and the loaded point is kept.
            if (building != null)
            {
                buildingPoint = building.point;
            }
        }

        public override void AfterLoad()
        {
            // Reloads the building from the saved point. If none is found, the reference stays
            // null and only a log line is written.
            building = BuildingManager.instance.GetBuilding(buildingPoint, false);
            if (building == null)
            {
                Debug.Log("no building");
            }
        }
        
        public override bool IsStillValid()
        {
            return (SimManager.instance.sim.simData.buildings.ContainsKey(buildingPoint));
        }
    }
}
