/*
 * Moves a transport to a shore tile and unloads its crew onto a landing tile. If no landing tile
 * was given, a random neighbouring ground tile is picked. Each unloaded crew member is then sent
 * toward the target, and the action ends. A missing shore or target, or no free landing tile, ends
 * the action early.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionDeploy : Action
    {
        public Point target;
        public Point shore;
        public Point landing;

        public ActionDeploy(Unit unit, Point target, Point shore, Point landing)
        {
            this.type = Action.Type.deploy;
            this.unit = unit;
            this.target = target;
            this.shore = shore;
            this.landing = landing;
        }

        public override void Advance(float stepTime)
        {
            if (shore == null)
            {
                Complete();
                return;
            }
            if (target == null)
            {
                Complete();
                return;
            }
            if (unit.point != shore)
            {
                unit.InsertMoveTo(shore, ActionMoveTo.MovePriority.low, this, false);
                return;
            }
            else
            {
                if (landing == null)
                {
                    // Only ground tiles around the shore are considered. With none, the crew stays
                    // aboard.
                    Point[] possibleLanding = Grid.Around8Points(unit.point, UnitBlueprint.MovementType.ground);
                    if (possibleLanding.Length == 0)
                    {
                        Complete();
                        return;
                    }
                    // Picks one of the neighbouring tiles through SimRandom.
                    landing = possibleLanding[SimRandom.Range(0, possibleLanding.Length)];
                }
                // Walks backwards and stops before index 0, so the first crew member stays aboard.
                // For example, a crew of 3 lets members 2 and 1 off.
                for (int i = unit.crew.Count - 1; i > 0; i--)
                {
                    Unit crew = unit.crew[i];
                    crew.ExitVehicle();
                    crew.point = landing;
                    // The crew's moves get no parent action, so each walks to the target on its
                    // own.
                    crew.InsertMoveTo(target, ActionMoveTo.MovePriority.low, 0.75f, null, false);
                }
                Complete();
            }
        }

        public override string InfoText()
        {
            return Localize.Translate("deploy units");
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }
        
        public override bool IsStillValid()
        {
            // Requires at least two crew, since index 0 always stays aboard.
            if (unit.crew.Count < 2)
                return false;

            return base.IsStillValid();
        }
    }
}
