/*
 * Keeps a unit striking every enemy around its point each time aim reaches 1, splitting its melee
 * damage evenly among them. The fight lasts while enemies or hive presence remain and an optional
 * time limit has not run out.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionFightMelee : Action
    {
        public float aim; // when it reaches 1, units deliver damage (this is instead of a countdown timer)
        public float limitedTime; // give up and retreat if not won

        public ActionFightMelee(Unit unit) : base()
        {
            type = Action.Type.fightMelee;
            this.unit = unit;
            // -1 disables the limit; only a positive value counts down.
            limitedTime = -1;
            // Starts at 1, so the first step strikes at once.
            aim = 1f;
        }

        public ActionFightMelee(Unit unit, float limitedTime) : base()
        {
            type = Action.Type.fightMelee;
            this.unit = unit;
            this.limitedTime = limitedTime;
            aim = 1f;
        }

        //update procedure for InGame, Continuous Time
        override public void Advance(float stepTime)
        {
            Horde horde = SimManager.instance.sim.horde;
            float hive = SimManager.instance.sim.hive.HiveValue(unit.point);

            // A positive hive value at the unit's point keeps the fight going even with no horde
            // enemies around.
            if (!horde.EnemyPresentAround(unit.point) && hive == 0)
            {
                Complete();
                return;
            }

            // A limit of 3 with 0.5 steps ends the action on the sixth step, before that step can
            // strike.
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
                Point[] enemies = horde.EnemiesAround(unit.point);

                if (enemies.Length != 0 || hive > 0)
                {
                    float number_of_enemies_around = enemies.Length;
                    // Melee damage, scaled by aim clamped to [1, 100], is shared among the
                    // enemies: 12 damage at aim 1.5 against three enemies deals 6 to each.
                    float damage = unit.MeleeDamage() * Mathf.Clamp(aim, 1f, 100f) / number_of_enemies_around;
                    foreach (Point enemy in enemies)
                    {
                        horde.InflictDamage(enemy, damage);
                    }
                    SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
                    unit.GainXP();
                }

                // Reset even when nothing was hit, so the next strike again needs a full unit of
                // aim.
                aim = 0;
            }
        }
        override public string InfoText()
        {
            return Localize.Translate("fight");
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
