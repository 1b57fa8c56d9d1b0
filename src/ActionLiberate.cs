/*
 * A unit walks to a city tile and makes sure a House record exists for it. Before working, it
 * fights nearby enemies by inserting a fight action ahead of itself. It then raises the house's
 * liberation by stepTime up to 100, creating an inhabitant when the first slot is empty. After
 * finishing, a unit without a workplace may chain to another house nearby.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionLiberate : Action
	{
		public Point destination;

		public ActionLiberate(Unit unit, Point city)
		{
			type = Type.liberate;
			this.unit = unit;
			this.destination = city;

			//check if city
			Biome biome = Grid.instance.GetBiome(city);
			// If the target tile is not a city, the action completes right away, before its first
			// Advance.
			if (biome == null || biome.type != Biome.BiomeType.city) Complete();
		}

		public override void Advance(float stepTime)
		{
			//not yet there
			if (unit.point != destination) { unit.InsertMoveTo(destination, ActionMoveTo.MovePriority.low, this, true); return; }

			//check if house is in records
			if (!SimManager.instance.sim.simData.houses.ContainsKey(destination)) SimManager.instance.sim.simData.houses.Add(destination, new House(destination));

			//engage with enemies
			if (unit.RangedDamage(true) > 0 && EnemyManager.instance.NearestEnemy(unit.point, unit.RangedRange(), out Point target, out Giant giant))
			{
				// A giant target takes priority over an ordinary ranged target.
				if (giant != null) { unit.actions.Insert(0, new ActionFightGiant(unit, giant.ID)); return; }
				if (target != null) { unit.actions.Insert(0, new ActionFightRanged(unit, target)); return; }
			}
			// Melee is chosen when the horde has enemies around the house, even if ranged combat
			// did not apply.
			if (SimManager.instance.sim.horde.EnemyPresentAround(destination))
			{
				unit.actions.Insert(0, new ActionFightMelee(unit, -1f)); return;
			}

			//liberate
			House house = SimManager.instance.sim.simData.houses[destination];

			if (house.liberation >= 100) //already liberated
			{
				Complete();
				LookForAnother();
				return;
			}

			// Liberation grows by stepTime, so a house starting at 0 needs 100 time units of work.
			house.liberation += stepTime;

			// If inhabitants[0] is already filled, this branch is skipped; the next Advance then
			// sees liberation at or above 100 and finishes through the already-liberated branch.
			if (house.liberation >= 100 && house.inhabitants[0] == -1) //fully liberated, somebody should come out
			{
				house.liberation = 100;
				house.Birth(0);
				Complete();
				LookForAnother();
			}
		}

		void LookForAnother()
		{
			// Units with a workplace do not chain to another house.
			if (unit.GetWorkplace() != null) { Complete(); return; }

			// The search starts from the house just finished; 5 is passed as the search limit.
			Point nextAddress = BuildingManager.instance.FindHouseToLiberate(destination, 5);
			if (nextAddress != null) 
			{
				Pathfinder pathfinder = new Pathfinder(unit.point, nextAddress, UnitBlueprint.MovementType.ground, true, 32);
				// An empty path means the next house cannot be reached, so nothing is chained.
				if (pathfinder.path.Count == 0) { Complete(); return; }
				// The new liberation action is inserted at the front of the queue so it runs next.
				unit.actions.Insert(0, new ActionLiberate(unit, nextAddress));
				return;
			}

			Complete();
		}

		public override string InfoText() { return Localize.Translate("repair house"); }
	}
}
