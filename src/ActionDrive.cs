/*
 * Puts a unit into a vehicle and keeps it there as driver or passenger. Each Advance first tries
 * to board the unit. Until the unit is seated, it waits for the vehicle or walks to it. Once
 * seated, the unit's position is pinned to the vehicle's point and it fires at a giant or point
 * target set from outside. giantTarget, rangedTarget and aim are not saved, so after a load a
 * seated unit holds no target and its aim starts from zero. Completing the action makes a set unit
 * leave the vehicle, so every path that ends through Complete also unboards it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionDrive: ActionUnit
    {
        /// <summary>
        /// Saved with the action; false while the unit is still reaching the vehicle, true once it
        /// rides in it.
        /// </summary>
        public bool isSeated; // else waits
        [NonSerialized]
        public Point rangedTarget;
        /// <summary>
        /// Aim built up towards the next shot; both targets share it, and it is reset to 0 after
        /// each shot.
        /// </summary>
        [NonSerialized]
        float aim;
        [NonSerialized]
        public Giant giantTarget;

        /// <summary>
        /// Starts unseated; the vehicle's ID is kept so Advance can test whether the vehicle still
        /// exists in the sim's unit table.
        /// </summary>
        public ActionDrive(Unit unit, Unit vehicle) : base()
        {
            type = Type.drive;
            this.unit = unit;
            this.actionUnit = vehicle;
            this.actionUnitID = vehicle.ID;
            isSeated = false;
        }

        override public void Advance(float stepTime)
        {
            base.Advance(stepTime);
            // The vehicle has left the sim (or a save was loaded without it): the base completed
            // this action.
            if (!SimManager.instance.sim.simData.units.ContainsKey(actionUnitID))
            {
                return;
            }

            // Boarding is retried on every step, so a unit that has no vehicle at this point
            // climbs back in whenever BoardVehicle succeeds.
            if (unit.inVehicle == null)
            {
                unit.BoardVehicle(actionUnit);
            }

            // BoardVehicle did not set inVehicle, so there is nothing to drive and the action
            // ends.
            if (unit.inVehicle == null)
            {
                Complete();
                return;
            }

            // A dead unit leaves the vehicle and the action ends.
            if (unit.Health() == 0)
            {
                unit.ExitVehicle();
                Complete();
                return;
            }

            if (isSeated)
            {
                // While seated the unit does not move on its own; copying the vehicle's point each
                // step keeps range checks and the area where blood is drawn in step with the
                // vehicle.
                unit.point = unit.inVehicle.point;

                // Shuttle passengers and mech units never fire from this action; while seated they
                // only follow the vehicle's point.
                if (unit.inVehicle.type == Unit.Type.spaceShuttle)
                {
                    return;
                }
                if (unit.type == Unit.Type.mech)
                {
                    return;
                }
                // The giant target is handled first; if it is not dropped, the point target below
                // is still processed in the same step and adds stepTime to the shared aim again.
                if (giantTarget != null)
                {
                    // With 0.25 steps the fourth step reaches 1 and fires; a single step of 1.5
                    // fires with a damage factor of 1.5 through the clamp to [1, 100].
                    aim += stepTime;
                    if (aim >= 1f)
                    {
                        // Grenade launcher, rifle and bow are tried in that order inside the same
                        // ready step. Aim is reset after the first shot, so a further weapon that
                        // also has ammo fires in this step with the clamp's floor factor of 1.
                        if (unit.HasEquipment(Mats.Type.granadeLauncher) && unit.granades > 0)
                        {
                            SimManager.instance.sim.horde.InflictDamage(giantTarget.point, unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f));
                            unit.granades--;
                            unit.Relaod();
                            SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                            unit.GainXP();
                            SimManager.instance.sim.simData.granadesShot++;
                            aim = 0;
                            // Emptying a weapon drops the target and ends the step, so the weapons
                            // after it do not fire this step.
                            if (unit.granades <= 0)
                            {
                                giantTarget = null;
                                return;
                            }
                        }
                        if (unit.HasEquipment(Mats.Type.rifle) && unit.bullets > 0)
                        {
                            SimManager.instance.sim.horde.InflictDamage(giantTarget.point, unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f));
                            // A rifle shot spends two bullets, and the statistic counts both.
                            unit.bullets -= 2;
                            unit.Relaod();
                            SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                            unit.GainXP();
                            SimManager.instance.sim.simData.bulletsShot += 2;
                            aim = 0;
                            if (unit.bullets <= 0)
                            {
                                giantTarget = null;
                                return;
                            }
                        }
                        if (unit.HasEquipment(Mats.Type.bow) && unit.arrows > 0)
                        {
                            SimManager.instance.sim.horde.InflictDamage(giantTarget.point, unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f));
                            unit.arrows--;
                            unit.Relaod();
                            SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                            SimManager.instance.sim.simData.arrowsShot++;
                            unit.GainXP();
                            aim = 0;
                            if (unit.arrows <= 0)
                            {
                                giantTarget = null;
                                return;
                            }
                        }
                    }
                    // Range and health are checked only after firing, so a target that has just
                    // left range or died still gets this step's shot before it is dropped.
                    if (Point.Distance(unit.point, giantTarget.point) > unit.RangedRange())
                    {
                        giantTarget = null;
                        return;
                    }
                    if (giantTarget.Health() <= 0)
                    {
                        giantTarget = null;
                        return;
                    }
                }
                // A point target runs the same firing sequence, but stays set only while the horde
                // still has an enemy at that point.
                if (rangedTarget != null)
                {
                    aim += stepTime;
                    if (aim >= 1f)
                    {
                        if (unit.HasEquipment(Mats.Type.granadeLauncher) && unit.granades > 0)
                        {
                            SimManager.instance.sim.horde.InflictDamage(rangedTarget, unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f));
                            unit.granades--;
                            unit.Relaod();
                            SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                            unit.GainXP();
                            SimManager.instance.sim.simData.granadesShot++;
                            aim = 0;
                            if (unit.granades <= 0)
                            {
                                rangedTarget = null;
                                return;
                            }
                        }
                        if (unit.HasEquipment(Mats.Type.rifle) && unit.bullets > 0)
                        {
                            SimManager.instance.sim.horde.InflictDamage(rangedTarget, unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f));
                            unit.bullets -= 2;
                            unit.Relaod();
                            SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                            unit.GainXP();
                            SimManager.instance.sim.simData.bulletsShot += 2;
                            aim = 0;
                            if (unit.bullets <= 0)
                            {
                                rangedTarget = null;
                                return;
                            }
                        }
                        if (unit.HasEquipment(Mats.Type.bow) && unit.arrows > 0)
                        {
                            SimManager.instance.sim.horde.InflictDamage(rangedTarget, unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f));
                            unit.arrows--;
                            unit.Relaod();
                            SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                            unit.GainXP();
                            SimManager.instance.sim.simData.arrowsShot++;
                            aim = 0;
                            if (unit.arrows <= 0)
                            {
                                rangedTarget = null;
                                return;
                            }
                        }
                    }
                    if (Point.Distance(unit.point, rangedTarget) > unit.RangedRange())
                    {
                        rangedTarget = null;
                        return;
                    }
                    if (!SimManager.instance.sim.horde.EnemyPresent(rangedTarget))
                    {
                        rangedTarget = null;
                        return;
                    }
                }
            }
            else // is not seated
            { 
                // Not yet seated. If the vehicle has a move order whose destination is the unit's
                // own point, the vehicle is on its way to the unit, so the unit waits.
                foreach (Action a in unit.inVehicle.actions)
                {
                    if (a.type == Type.moveTo && ((ActionMoveTo)a).destination == unit.point)
                    {
                        return;
                    }
                }

                // For a water vehicle the unit is never walked onto it. Boarding succeeds only
                // when the unit stands on one of the nine points around the vehicle, null entries
                // skipped. On a match the unit jumps to the vehicle's point and is removed from
                // the selection.
                if (unit.inVehicle.GetBlueprint().movementType == UnitBlueprint.MovementType.water)
                {
                    Point[] neighbors = Grid.Around9Points(unit.inVehicle.point);
                    for (int i = 0; i < neighbors.Length; i++)
                    {
                        if (neighbors[i] != null &&  neighbors[i] == unit.point)
                        {
                            isSeated = true;
                            unit.point = unit.inVehicle.point;
                            if (Select.instance.selectedUnits.Contains(unit))
                            {
                                Select.instance.selectedUnits.Remove(unit);
                            }
                        }
                    }
                    // Returns whether or not a match was found, so water boarding never reaches
                    // the isSeated assignment below; an unmatched unit waits until the vehicle is
                    // next to it.
                    return;
                }
                else
                {
                    // A land vehicle is reached by walking. The move is queued ahead of this
                    // action with low priority, and this action continues once the unit shares the
                    // vehicle's point.
                    if (unit.point != unit.inVehicle.point)
                    {
                        unit.InsertMoveTo(unit.inVehicle.point,
                            ActionMoveTo.MovePriority.low, this, true);
                        return;

                    }
                }
                // Reached only when the unit already stands on the vehicle's point.
                isSeated = true;
            }

        }

        /// <summary>
        /// Shows "in" or "entering" followed by the vehicle's singular name, chosen by isSeated;
        /// returns an empty string once the unit has no vehicle.
        /// </summary>
        override public string InfoText()
        {
            if (unit.inVehicle == null)
            {
                return "";
            }
            if (isSeated) return Localize.Translate("in") + " " +
                    UnitManager.instance.blueprints[(int)unit.inVehicle.type].TranslatedNameSingular();
            else return Localize.Translate("entering") + " " +
                    UnitManager.instance.blueprints[(int)unit.inVehicle.type].TranslatedNameSingular();
        }

        /// <summary>
        /// Leaves the vehicle first whenever unit is set, so ending the action by any path also
        /// takes the unit out of the vehicle.
        /// </summary>
        public override void Complete()
        {
            if (unit != null)
            {
                unit.ExitVehicle();
            }
            base.Complete();
        }
    }
}
