/*
 * Makes a unit shoot at an enemy point with one loaded weapon each time aim reaches 1. The action
 * completes when the target point is empty of enemies or enemies are around a unit that has no
 * workplace and is not a vehicle. It also completes when a vehicle lacks a driver, the optional
 * time limit runs out, a cannon operator's cannon is empty, or the weapon used runs dry. Every
 * eleventh ready step it re-picks the nearest enemy in range, but ends instead of switching onto a
 * giant.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionFightRanged : Action
    {
        public float aim; // when it reaches 1, units deliver equipped damage
        /// <summary>
        /// Saved; the enemy point being shot at, which may change when re-aiming.
        /// </summary>
        public Point target;
        public float limitedTime; // give up and retreat if not won
        [NonSerialized]
        public int timeToReaim; // re-choose the target

        public ActionFightRanged(Unit unit, Point target) : base()
        {
            type = Action.Type.fightRanged;
            this.unit = unit;
            this.target = target;
            // Starts at 1, so the first step already fires.
            aim = 1f;
            // -1 means no limit; only a positive value counts down.
            limitedTime = -1;
        }

        public ActionFightRanged(Unit unit, Point target, float limitedTime) : base()
        {
            type = Action.Type.fightRanged;
            this.unit = unit;
            this.target = target;
            aim = 1f;
            this.limitedTime = limitedTime;
        }

        //update procedure for InGame, Continuous Time
        override public void Advance(float stepTime)
        {
            if (!SimManager.instance.sim.horde.EnemyPresent(target))
            {
                Complete();
                return;
            }

            // A unit without a workplace that is not a vehicle stops shooting once enemies are
            // around its own point.
            if (unit.GetWorkplace() == null && !unit.GetBlueprint().isVehicle
                && SimManager.instance.sim.horde.EnemyPresentAround(unit.point))
            {
                Complete();
                return;
            }

            if (unit.GetBlueprint().isVehicle && !unit.HasDriver())
            {
                Complete();
                return;
            }

            if (limitedTime > 0)
            {
                limitedTime -= stepTime;
                if (limitedTime <= 0)
                {
                    Complete();
                    return;
                }
            }

            aim += stepTime;
            if (aim >= 1f)
            {
                if (unit.GetWorkplace() != null && unit.GetWorkplace().GetBlueprint().functionCannon
                    && ((StorageBuilding)unit.GetWorkplace()).ammo == 0)
                {
                    Complete();
                    return;
                }

                // Counts ready steps. Values 1 to 10 keep the target; on the 11th the counter
                // resets to 0 and the nearest enemy within the unit's ranged range is searched.
                timeToReaim++;
                if (timeToReaim > 10)
                {
                    timeToReaim = 0;
                    bool potentialFound = EnemyManager.instance.NearestEnemy (unit.point, unit.RangedRange(), out Point potentialTarget, out Giant giant);
                    if (potentialFound)
                    {
                        if (giant == null) // dont switch targets all the time against the giants
                        {
                            // If the search finds nothing, the current target stays.
                            target = potentialTarget;
                        }
                        else
                        {
                            Complete();
                            return;
                        }
                    }
                }

                float hiveValue = SimManager.instance.sim.hive.HiveValue(target);

                // The weapons form an else-if chain, so at most one fires per ready step,
                // preferring grenade launcher, then rifle, then bow.
                if (unit.HasEquipment(Mats.Type.granadeLauncher) && unit.granades > 0)
                {
                    float damage = unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f);
                    unit.granades--;
                    unit.Relaod();
                    SimManager.instance.sim.horde.InflictDamage(target, damage);
                    SimManager.instance.sim.simData.granadesShot++;
                    SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                    unit.GainXP();
                    if (unit.granades <= 0)
                    {
                        Complete();
                        return;
                    }
                }
                else
                if (unit.HasEquipment(Mats.Type.rifle) && unit.bullets > 0)
                {
                    int bullets = 2;
                    // A mech spends four bullets per shot instead of two; the damage formula is
                    // unchanged.
                    if (unit.type == Unit.Type.mech)
                    {
                        bullets = 4;
                    }
                    // Aim that reached 1.3 in one step multiplies the ranged damage by 1.3.
                    float damage = unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f);
                    unit.bullets -= bullets;
                    unit.Relaod();
                    SimManager.instance.sim.horde.InflictDamage(target, damage);
                    SimManager.instance.sim.simData.bulletsShot += bullets;
                    SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                    unit.GainXP();
                    if (unit.bullets <= 0)
                    {
                        Complete();
                        return;
                    }
                }
                else
                if (unit.HasEquipment(Mats.Type.bow) && unit.arrows > 0)
                {
                    float damage = unit.RangedDamage(true) * Mathf.Clamp(aim, 1f, 100f);
                    unit.arrows--;
                    unit.Relaod();
                    SimManager.instance.sim.horde.InflictDamage(target, damage);
                    SimManager.instance.sim.simData.arrowsShot++;
                    SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                    unit.GainXP();
                    if (unit.arrows <= 0)
                    {
                        Complete();
                        return;
                    }
                }

                // Also reset when no weapon had ammo, so a unit with empty weapons keeps aiming
                // without shooting until another check ends the action.
                aim = 0;
            }
        }

        override public string InfoText()
        {
            return Localize.Translate("shoot");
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
