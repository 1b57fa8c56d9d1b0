/*
 * A worker tied to a building gathers that building's resource from nearby terrain and carries it
 * back. Each Advance call moves the unit to the resource tile, adds stepTime to a chopping timer,
 * and takes one unit of material per full cycle, lowering the tile's biome step through Diffs.
 * When the unit's mats are full, a delivery to the building is inserted ahead of this action. The
 * action ends when the unit has no workplace, the building has no free storage for the resource,
 * or no resource tile is left in reach.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionGatherResource : ActionBuilding
	{
		/// <summary>
		/// Seconds spent on the current cycle. With the default choppingTime of 1 and steps of 0.25
		/// it reads 0.25, 0.5, 0.75, 1.0, so the fourth Advance takes a unit.
		/// </summary>
		float chopping = 0f;
		/// <summary>
		/// Static and shared, so ActionGatherResourceFree uses the same cycle length.
		/// </summary>
		[NonSerialized] public static float choppingTime = 1f;

		/// <summary>
		/// Not saved; AfterLoad clears it, so after loading the unit searches for the nearest
		/// resource again.
		/// </summary>
		[NonSerialized] Point gatherPoint;

		//used from eg. quarry
		public ActionGatherResource(Unit unit, Building building)
		{
			type = Type.gatherResource;
			this.unit = unit;

			this.building = building;
			buildingPoint = building.point;

			chopping = 0f;
		}

		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			playingSound = false;

			if (unit.GetWorkplace() == null) { Complete(); return; }

			if (building.status == Building.Status.underConstruction)
			{
				// This action is not completed, so it stays queued behind the construction work
				// and runs again afterwards.
				unit.actions.Insert(0, new ActionConstruct(unit, building)); return;
			}

			StorageBuilding storageBuilding = building as StorageBuilding;
			// Gathering stops as soon as the building cannot store any more of its gather
			// resource.
			if (storageBuilding.storage.NumOfMats(building.GetBlueprint().gatherResource, MatContainer.MatAmountParam.freeStorage) == 0) { Complete(); return; }

			if (unit.mats.TotalFreeCapacity() > 0)
			{
				if (gatherPoint == null)
				{
					// The search is centred on the building and limited to its serviceReach, not
					// to the unit's position.
					gatherPoint = SimManager.instance.sim.areas.FindNearestResource(building, building.GetBlueprint().gatherResource, building.GetBlueprint().serviceReach);
				}

				if (gatherPoint == null) { Complete(); return; }

				//move to gather resource point
				if (UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, gatherPoint))
				{
					// On a walkable resource tile the unit must stand on the tile itself.
					if (unit.point != gatherPoint)
					{
						unit.InsertMoveTo(gatherPoint, ActionMoveTo.MovePriority.low, 0.4f, this, true); return;
					}
				}
				else
				{
					// On a tile that cannot be walked on, the unit works from within 1.5 of it,
					// reaching the nearest accessible point toward itself.
					if (Point.Distance(unit.point, gatherPoint) > 1.5f)
					{
						Point p = Point.NearestAccesible(gatherPoint, unit.point, UnitBlueprint.MovementType.ground);
						if (p == null) { Complete(); return; }
						unit.InsertMoveTo(p, ActionMoveTo.MovePriority.low, this, true); return;
					}
				}

				//gather resource
				chopping += stepTime;
				if (chopping < choppingTime)
				{
					// While the cycle runs, the unit is placed at the tile centre and the sound
					// flag is set; playingSound was cleared above, so it stays true only on
					// chopping steps.
					unit.worldX = gatherPoint.x + 0.5f;
					unit.worldZ = gatherPoint.y + 0.5f;
					playingSound = true;
					return;
				}

				chopping = 0f;

				int step;
				// step is the tile's remaining level; each unit taken lowers it by one.
				Biome biome = Grid.instance.GetBiome(gatherPoint, out step);
				if (step == 0) { Complete(); return; }
				if (biome == null) { Complete(); return; }
				// The tile may have changed since it was found, so its biome is checked again
				// before anything is taken.
				if (biome.resource != building.GetBlueprint().gatherResource) { Complete(); return; }

				if (unit.mats.TotalFreeCapacity() == 0) return;

				unit.mats.AddMats(biome.resource, 1);

				// For example, step 3 becomes 2 after one unit is taken.
				Diffs.Diff(gatherPoint, biome.type, step - 1);

				// At step 1 the tile becomes arid at level 0, and gatherPoint is cleared so the
				// next cycle searches again.
				if (step < 2) //we chopped last bit
				{
					Diffs.Diff(gatherPoint, Biome.BiomeType.arid, 0);
					Ground.instance.environs.DiffChanged(gatherPoint);
					gatherPoint = null;
				}

				// Only one unit is taken per call, so free capacity is checked again on the next
				// call. Once the unit is full, the code below delivers to the building or, if the
				// building has no room, calls EmptyStorageBuilding.
				return;
			}

			//deliver mats
			if (storageBuilding.storage.NumOfMats(building.GetBlueprint().gatherResource, MatContainer.MatAmountParam.freeStorage) == 0) { unit.EmptyStorageBuilding(storageBuilding); return; }

			//move to deliver address
			unit.actions.Insert(0, new ActionDeliverMats(unit, storageBuilding, ActionDeliverMats.DeliverDirection.toBuilding, building.GetBlueprint().gatherResource, unit.mats.capacity));
		}

		/// <summary>
		/// The resource and building type enums are cast to int and used as indexes into the
		/// blueprint arrays.
		/// </summary>
		public override string InfoText() { return Localize.Translate("gather {0} in {1}", MatManager.instance.blueprints[(int)building.GetBlueprint().gatherResource].TranslatedNamePlural(), BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular()); }

		public override void AfterLoad()
		{
			base.AfterLoad();
			gatherPoint = null;
		}
	}
}
