/*
 * A unit without a building gathers a given material from the terrain nearest to itself. Each
 * Advance call finds or reuses a resource tile, moves there, and runs chopping cycles of
 * ActionGatherResource.choppingTime. Each cycle adds one unit to the unit's mats and lowers the
 * tile's step. The constructors can preset a gather point and a target amount; the amount defaults
 * to the unit's mats capacity. The action ends when the amount is reached, the tile runs out or
 * stops matching, or no resource is found.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionGatherResourceFree : Action
	{
		float chopping = 0f;

		/// <summary>
		/// Not saved, so a point passed to a constructor is dropped on load, and the unit then
		/// searches from its own position instead.
		/// </summary>
		[NonSerialized] Point gatherPoint;
		public Mats.Type matType;
		/// <summary>
		/// Units still to collect; each cycle that takes a unit lowers it by one.
		/// </summary>
		public int amount;

		public ActionGatherResourceFree(Unit unit, Mats.Type matType)
		{
			type = Type.gatherResourceFree;
			this.unit = unit;
			this.matType = matType;
			chopping = 0f;
			amount = unit.mats.capacity;
		}

		public ActionGatherResourceFree(Unit unit, Mats.Type matType, Point gatherPoint)
		{
			type = Type.gatherResourceFree;
			this.unit = unit;
			this.matType = matType;
			chopping = 0f;
			this.gatherPoint = gatherPoint;
			amount = unit.mats.capacity;
		}

		public ActionGatherResourceFree(Unit unit, Mats.Type matType, Point gatherPoint, int amount)
		{
			type = Type.gatherResourceFree;
			this.unit = unit;
			this.matType = matType;
			chopping = 0f;
			this.gatherPoint = gatherPoint;
			this.amount = amount;
		}

		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			playingSound = false;

			if (gatherPoint == null)
			{
				// The search is centred on the unit's current point, so once a tile is used up the
				// next tile is the one nearest to where the unit stands.
				gatherPoint = SimManager.instance.sim.areas.FindNearestResource(unit.point, matType, MatManager.resourceSearchDistance);
			}

			if (gatherPoint == null)
			{
				Complete();
				Debug.Log("resource depleted");
				return;
			}

			// When the unit is full, DisposeOfMats is called and this action stays queued.
			if (unit.mats.TotalFreeCapacity() == 0) { unit.DisposeOfMats(); return; }

			//move to gather resource point
			if (UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, gatherPoint))
			{
				if (unit.point != gatherPoint)
				{
					unit.InsertMoveTo(gatherPoint, ActionMoveTo.MovePriority.low, 0.4f, this, true); return;
				}
			}
			else
			{
				// The reach for a tile that cannot be walked on is 1.75 here, wider than the 1.5
				// used by the building-bound gatherer.
				if (Point.Distance(unit.point, gatherPoint) > 1.75f)
				{
					Point p = Point.NearestAccesible(gatherPoint, unit.point, UnitBlueprint.MovementType.ground);
					if (p == null) { Complete(); return; }
					unit.InsertMoveTo(p, ActionMoveTo.MovePriority.low, this, true); return;
				}
			}

			//gather resource
			chopping += stepTime;
			if (chopping < ActionGatherResource.choppingTime)
			{
				unit.worldX = gatherPoint.x + 0.5f;
				unit.worldZ = gatherPoint.y + 0.5f;
				playingSound = true;
				return;
			}

			// The timer is reset before the checks below, so a failed check does not carry extra
			// time into the next cycle.
			chopping = 0f;

			int step;
			Biome biome = Grid.instance.GetBiome(gatherPoint, out step);
			if (step == 0) { Complete(); return; }
			if (biome == null) { Complete(); return; }
			if (biome.resource != matType) { Complete(); return; }

			// Unlike the building version, a full unit at this point ends the action.
			if (unit.mats.TotalFreeCapacity() == 0) { Complete(); return; }

			unit.mats.AddMats(biome.resource, 1);

			Diffs.Diff(gatherPoint, biome.type, step - 1);

			// When the last level is taken, the tile turns arid at level 0, and Complete is
			// called.
			if (step < 2) //we chopped last bit
			{
				Diffs.Diff(gatherPoint, Biome.BiomeType.arid, 0);
				Ground.instance.environs.DiffChanged(gatherPoint);
				gatherPoint = null;
				Complete();
			}

			amount--;
			// Stops once amount reaches 0; e.g. amount 3 ends after three units.
			if (amount < 1) { Complete(); return; }
		}

		public override string InfoText() { return Localize.Translate("gather {0}", MatManager.instance.blueprints[(int)matType].TranslatedNamePlural()); }

		public override void AfterLoad()
		{
			base.AfterLoad();
			gatherPoint = null;
		}
	}
}
