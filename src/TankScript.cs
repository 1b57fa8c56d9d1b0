/*
 * Fires shots for a unit's visual while its current action is a ranged fight, a giant fight or a
 * drive with a target. Each branch adds sim time to fireTime and calls FireShell once it exceeds
 * 1. FireShell spawns a shell and muzzle flash for tanks, or an explosive arrow and explosion
 * effect for gunboats, and resets fireTime.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    public class TankScript : MonoBehaviour
    {
        public UnitObject unitObject;
        /// <summary>
        /// The timer is shared by all branches and is reset only inside FireShell's tank and
        /// gunboat cases, so for other unit types it keeps growing.
        /// </summary>
        private float fireTime;
        public Transform muzzle;

        void Update()
        {
            if(unitObject.unit.CurrentActionType() == Action.Type.fightRanged)
            {
                fireTime += SimManager.DeltaTime;
                if(fireTime > 1)
                {
                    ActionFightRanged action = unitObject.unit.CurrentAction() as ActionFightRanged;
                    FireShell(action.target);
                }
            }

            if(unitObject.unit.CurrentActionType() == Action.Type.fightGiant)
            {
                fireTime += SimManager.DeltaTime;
                if(fireTime > 1)
                {
                    ActionFightGiant action = unitObject.unit.CurrentAction() as ActionFightGiant;
                    // While giant is null, the timer keeps accumulating and fires on the first
                    // frame a giant is set.
                    if(action.giant != null)
                        FireShell(action.giant.point);
                }
            }

            if(unitObject.unit.CurrentActionType() == Action.Type.drive)
            {
                ActionDrive action = unitObject.unit.CurrentAction() as ActionDrive;
                if(action.rangedTarget != null)
                {
                    fireTime += SimManager.DeltaTime;
                    if(fireTime > 1)
                        FireShell(action.rangedTarget);
                }
                // With both targets set, the timer gets two deltas per frame. After the ranged
                // shot resets it to 0, this check normally stays below 1, so at most one shell
                // fires per frame.
                if(action.giantTarget != null)
                {
                    fireTime += SimManager.DeltaTime;
                    if(fireTime > 1)
                        FireShell(action.giantTarget.point);
                }
            }
        }

        private void FireShell(Point point)
        {
            if(unitObject.unit.type == Unit.Type.tank)
            {
                GameObject bullet = SFXManager.instance.bullets.Request(Ground.instance.bulletMaster);
                // The aim point is the cell's world position plus Utils.halfVec and a SimRandom
                // offset of .3f, which scatters hits, while the unjittered point is also passed
                // on.
                bullet.GetComponent<Bullet>().FireShell(muzzle.position, Grid.PointToVec3(point) + SimRandom.RandomVec(.3f) + Utils.halfVec, point);
                fireTime = 0;

                SFXManager.instance.muzzleFlashes.Request(
                    Ground.instance.muzzleFlashMaster, 
                    muzzle.position
                ).transform.rotation = muzzle.rotation;
            }

            if(unitObject.unit.type == Unit.Type.gunboat)
            {
                GameObject arrow = SFXManager.instance.arrows.Request(Ground.instance.arrowMaster);
                arrow.GetComponent<Arrow>().FireArrow(
                    muzzle.position, 
                    Grid.PointToVec3(point) + SimRandom.RandomVec(.3f) + Utils.halfVec,
                    Mats.Type.explosives,
                    true,
                    Sound.SoundType.cannonFire
                );
                fireTime = 0;

                SFXManager.instance.explosions.Request(
                    Ground.instance.explosionMaster,
                    muzzle.position
                ).transform.rotation = muzzle.rotation;
            }
        }
    }
}
