/*
 * Makes a unit fight one giant, looked up by ID on every step. A unit with ranged damage shoots
 * while the giant is in range. A unit with melee damage strikes only while standing on the giant's
 * point. Otherwise a mobile unit without a workplace is sent after the giant by an ActionFollow
 * placed ahead of this action. The action completes when the giant is gone or dead, a vehicle
 * lacks a driver, a cannon operator's cannon is empty, or the unit can neither attack nor chase.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionFightGiant : Action
    {
        public float aim; // when it reaches 1, units deliver damage
        /// <summary>
        /// Only the ID is saved; the giant object is resolved from the horde on every step.
        /// </summary>
        public int giantID;
        [NonSerialized]
        public bool meleeOrRanged;
        [NonSerialized]
        public Point rangedTarget; // may be the point where giant was but that doesnt matter
        [NonSerialized]
        public Giant giant; // immitation of a pointer

        public ActionFightGiant(Unit unit, int giantID) : base()
        {
            type = Type.fightGiant;
            this.unit = unit;
            // Starts at 1, so the first Advance already attacks.
            aim = 1;
            this.giantID = giantID;
        }

        //update procedure for InGame (real time) checks
        override public void Advance(float stepTime)
        {
            Horde horde = SimManager.instance.sim.horde;
            // Looked up again each step, so a giant that has been removed ends the action at once.
            giant = horde.giants.GetGiant(giantID);
            if (giant == null)
            {
                Complete();
                return;
            }

            if (giant.Health() == 0)
            {
                Complete();
                return;
            }

            if (unit.GetBlueprint().isVehicle && !unit.HasDriver())
            {
                Complete();
                return;
            }

            // Ranged is tried first. A unit that has ranged damage but is out of range and cannot
            // chase falls through to the melee check.
            float damage = unit.RangedDamage(true);
            if (damage > 0)
            {
                if (Point.Distance(unit.point, giant.point) <= unit.RangedRange())
                {
                    meleeOrRanged = false;
                    rangedTarget = giant.point;
                    aim += stepTime;
                    if (aim >= 1f)
                    {
                        // Damage is dealt before ammo is spent, scaled by aim clamped to [1, 100]:
                        // ranged damage 8 with aim 1.2 deals 9.6.
                        SimManager.instance.sim.horde.InflictDamage(giant.point, damage * Mathf.Clamp (aim, 1f, 100f));
                        // Only the first weapon with ammo, in the order grenade launcher, rifle,
                        // bow, pays for the shot; a rifle shot costs two bullets.
                        if (unit.HasEquipment(Mats.Type.granadeLauncher) && unit.granades > 0)
                        {
                            unit.granades--;
                            SimManager.instance.sim.simData.granadesShot++;
                        }
                        else if (unit.HasEquipment(Mats.Type.rifle) && unit.bullets > 0)
                        {
                            unit.bullets -= 2;
                            SimManager.instance.sim.simData.bulletsShot += 2;
                        }
                        else if (unit.HasEquipment(Mats.Type.bow) && unit.arrows > 0)
                        {
                            unit.arrows--;
                            SimManager.instance.sim.simData.arrowsShot++;
                        }
                        unit.GainXP();

                        // A crew member whose workplace is a cannon stops once that building's
                        // ammo counter is 0.
                        if ((unit.GetWorkplace() != null && unit.GetWorkplace().GetBlueprint().functionCannon)
                            && ((StorageBuilding)unit.GetWorkplace()).ammo == 0)
                        {
                            Complete();
                            return;
                        }

                        aim = 0;
                    }
                    return;
                }
                else
                {
                    if (!unit.IsSeatedCrew()
                        &&
                        UnitManager.instance.CanMoveOver(unit.GetBlueprint().movementType, giant.point)
                        && unit.GetWorkplace() == null
                        )
                    {
                        // The follow is inserted at index 0 and this action returns without
                        // completing. It resumes after the follow ends, which happens once the
                        // giant is in range or has moved away.
                        unit.actions.Insert(0, new ActionFollow(unit, giant.ID));
                        return;
                    }

                }
            }
            float meleeDamage = unit.MeleeDamage();
            if (meleeDamage > 0)
            {
                // Melee needs exactly the giant's point; anything else either starts a chase or
                // ends the action below.
                if (unit.point == giant.point)
                {
                    meleeOrRanged = true;
                    aim += stepTime;
                    if (aim >= 1f)
                    {
                        SimManager.instance.sim.horde.InflictDamage(giant.point, meleeDamage * Mathf.Clamp(aim, 1f, 100f));
                        unit.GainXP();
                        aim = 0;
                    }
                    return;
                }
                else
                {
                    if (!unit.IsSeatedCrew()
                        &&
                         UnitManager.instance.CanMoveOver(unit.GetBlueprint().movementType, giant.point)
                         && unit.GetWorkplace() == null
                         )
                    {
                        unit.actions.Insert(0, new ActionFollow(unit, giant.ID));
                        return;
                    }
                }
            }
            // Reached when neither attack applies and no chase was started.
            Complete();
        }

        override public string InfoText()
        {
            return Localize.Translate("fight giant");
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
