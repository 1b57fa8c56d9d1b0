/*
 * Runs a cannon building through its crew unit. Advance sends the unit to construct the cannon if
 * it is unfinished, or to walk onto it. It reloads the cannon's ammo counter from stored ammo mats
 * and fires at the nearest enemy or giant within the blueprint's range each time aim reaches 1.
 * When the cannon cannot fire a full round, or finds no target, LookForAmmo may queue a fetch from
 * another building and a delivery back, and the action completes. Of this class's own fields, only
 * target is left out of saves.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionFireCannon : ActionBuilding
    {
        float aim; // when it reaches 1, the cannon delivers its damage
        int timeToReaim;

        [NonSerialized]
        public Point target;

        public ActionFireCannon(Unit unit, Building building) : base()
        {
            type = Action.Type.fireCannon;
            this.unit = unit;
            this.building = building;
            buildingPoint = building.point;
        }

        override public void Advance(float stepTime)
        {
            base.Advance(stepTime);
            playingSound = false;

            // The unit has no workplace, so there is no cannon to operate.
            if (unit.GetWorkplace() == null)
            {
                Complete();
                return;
            }

            if (building.status == Building.Status.underConstruction)
            {
                // Construction is queued ahead of this action, which returns without completing.
                unit.actions.Insert(0, new ActionConstruct(unit, building));
                return;
            }

            // The move is queued ahead of this action, which resumes once the unit is on the
            // cannon.
            if (unit.point != building.point)
            {
                unit.InsertMoveTo(building.point,
                    ActionMoveTo.MovePriority.low, this, unit.stance == Unit.Stance.defensive);
                return;
            }

            StorageBuilding cannon = (StorageBuilding)building;
            BuildingBlueprint bp = cannon.GetBlueprint();

            // One stored ammo mat sets the counter to that mat's ammo value. The counter is
            // replaced, not added to, so with 2 rounds per shot a leftover single round is lost on
            // reloading.
            if (cannon.ammo < bp.roundsPerShot && cannon.storage.NumOfMats(bp.usingAmmo, MatContainer.MatAmountParam.stored) > 0)
            {
                cannon.storage.RemoveMats(bp.usingAmmo, 1);

                cannon.ammo = MatManager.instance.blueprints[(int)bp.usingAmmo].ammo;
            }

            // Still short of a full round after reloading: the crew tries to fetch ammo and this
            // action ends.
            if (cannon.ammo < bp.roundsPerShot)
            {
                LookForAmmo(cannon);
                Complete();
                return;
            }

            aim += stepTime; // work done

            if (aim >= 1f)
            {
                // The countdown starts at 0, so the first ready step takes it to -1 and picks a
                // target. It is then set to 10, so a new target is chosen every eleventh ready
                // step.
                timeToReaim--;
                if (timeToReaim < 0)
                {
                    bool potentialFound = EnemyManager.instance.NearestEnemy(building.point, bp.rangedRange, out Point potentialTarget, out Giant giant);
                    if (potentialFound)
                    {
                        if (giant == null)
                        {
                            target = potentialTarget;
                        }
                        else
                        {
                            // Giants are aimed at their current point.
                            target = giant.point;
                        }
                    }
                    // A target kept from earlier survives a failed search; only with no target at
                    // all does the crew look for ammo and stop.
                    if (target == null)
                    {
                        LookForAmmo(cannon);
                        Complete();
                        return;
                    }
                    timeToReaim = 10;
                }
                // After a load the target is empty while the countdown may be positive. The step
                // then returns without firing or resetting aim, so the countdown drops by one per
                // step until a search runs.
                if (target == null)
                {
                    LookForAmmo(cannon); // just in case
                    return;
                }

                cannon.ammo-=  bp.roundsPerShot;
                aim = 0;

                // A cannon deals the blueprint's fixed damage; unlike the unit actions, aim does
                // not scale it.
                float damage = bp.rangedDamage;
                // Each shot adds its rounds to the statistic matching the ammo mat.
                if (bp.usingAmmo == Mats.Type.quiver)
                {
                    SimManager.instance.sim.simData.arrowsShot += bp.roundsPerShot;
                }
                else if (bp.usingAmmo == Mats.Type.ammoBox)
                {
                    SimManager.instance.sim.simData.bulletsShot += bp.roundsPerShot;
                }
                else if (bp.usingAmmo == Mats.Type.explosives)
                {
                    SimManager.instance.sim.simData.granadesShot += bp.roundsPerShot;
                }
                SimManager.instance.sim.horde.InflictDamage(target, damage);
                SimManager.instance.sim.areas.GetAreaFromWorldPoint(building.point).DrawBlood();

                // The target is kept while a horde enemy or a living giant remains at that point.
                // Otherwise it is cleared and the countdown set to 0, so the next ready step
                // searches again.
                if (!SimManager.instance.sim.horde.EnemyPresent(target))
                {
                    if (SimManager.instance.sim.horde.giants.GetGiant(target) == null || (SimManager.instance.sim.horde.giants.GetGiant(target) != null &&
                        SimManager.instance.sim.horde.giants.GetGiant(target).Health() == 0))
                    {
                        target = null;
                        timeToReaim = 0;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs free space both in the cannon's storage and in the unit, and a building within
        /// ActionConstruct.lookForMatRange that holds the ammo mat. It then completes this action
        /// and appends two deliveries sized to the unit's free capacity: fetching from that
        /// building, then bringing the mats to the cannon. Returns true in that case and false
        /// otherwise.
        /// </summary>
        bool LookForAmmo(StorageBuilding cannon)
        {
            BuildingBlueprint bp = cannon.GetBlueprint();
            int freeUnitSpace = unit.mats.TotalFreeCapacity();
            if (cannon.storage.TotalFreeCapacity() > 0
                && freeUnitSpace > 0
                && SimManager.instance.sim.areas.LookForResourceInBuildings(building, ActionConstruct.lookForMatRange, bp.usingAmmo, building.type,
                    out StorageBuilding somewhere))
            {
                Complete();
                unit.actions.Add(new ActionDeliverMats(unit, somewhere, ActionDeliverMats.DeliverDirection.fromBuilding,
                    bp.usingAmmo, freeUnitSpace));

                unit.actions.Add(new ActionDeliverMats(unit, building, ActionDeliverMats.DeliverDirection.toBuilding,
                    bp.usingAmmo, freeUnitSpace));
                return true;
            }

            return false;
        }
        /// <summary>
        /// Shows the cannon's singular name and its current ammo counter.
        /// </summary>
        override public string InfoText()
        {
            return Localize.Translate("firing {0}, ammunition: {1}",
                BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular(), ((StorageBuilding)building).ammo);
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
