/*
 * Walks a unit to a chosen point and places a new building of the given type there in a single
 * step. A tree on the point is cleared to arid ground unless the blueprint keeps trees standing.
 * Any existing building there is queued for destruction, and a farm also lays fields on the grass
 * tiles of the 3×3 square around it. The action completes right after placing.
 */
using System;
using UnityEngine;
namespace Brinetor
{
    [Serializable]
    public class ActionFoundBuilding : Action
    {
        public Point point;
        public Building.Type buildingType;

        public ActionFoundBuilding(Unit unit, Point point, Building.Type buildingType) : base()
        {
            type = Type.foundBuilding;
            this.unit = unit;
            this.point = point;
            this.buildingType = buildingType;
        }

        override public void Advance(float stepTime)
        {
            if (unit.point != point)
            {
                // The move goes ahead of this action with a 0.4 argument; founding starts only
                // once the unit stands exactly on the point.
                unit.InsertMoveTo(point, ActionMoveTo.MovePriority.low, 0.4f, this, true);
                return;
            }

            Biome b = Grid.instance.GetBiome(point);
            if (b != null && b.type == Biome.BiomeType.tree
                && !(BuildingManager.instance.blueprints[(int)buildingType].leaveTreeStanding))
            {
                Diffs.Diff(point, Biome.BiomeType.arid);
            }
            // The old building is not removed here, only added to the sim's destroy list; the new
            // building is added straight after.
            Building existingBuilding = BuildingManager.instance.GetBuilding(point);
            if (existingBuilding != null)
            {
                SimManager.instance.sim.buildingsToDestroy.Add(existingBuilding);
            }
            BuildingManager.instance.AddBuilding(point, buildingType);
            if (buildingType == Building.Type.farm)
            {
                // For a farm at (5,5), x and y each run from 4 to 6, covering nine tiles including
                // the farm's own, and each tile whose biome is grass gets a field.
                for (int x = (point.x - 1); x < (point.x + 2); x++)
                {
                    for (int y = (point.y - 1); y < (point.y + 2); y++)
                    {
                        Point corner = new Point(x, y);
                        Biome cornerBiome = Grid.instance.GetBiome(corner);
                        if (cornerBiome != null && cornerBiome.type == Biome.BiomeType.grass)
                        {
                            BuildingManager.instance.AddBuilding(corner, Building.Type.field);
                        }

                    }
                }
            }
            Complete();
        }

        override public string InfoText()
        {
            return Localize.Translate("found {0}",
                BuildingManager.instance.blueprints[(int)buildingType].TranslatedNameSingular());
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
        /// A founding order without a point is invalid; otherwise the base rules apply.
        /// </summary>
        public override bool IsStillValid()
        {
            if (point == null)
            {
                return false;
            }
            return base.IsStillValid();
        }

        public override void Complete()
        {
            base.Complete();
        }
    }
}
