/*
 * Sends a unit to an open storage building to trade what it carries for equipment. Advance walks
 * the unit next to the building and discards every carried mat that is not a supply. It then calls
 * EquipUnit, which takes equipment, ammunition and a spare bandage out of the building's storage.
 * A unit with a workplace finishes at once; any other unit keeps the action and retries every step
 * until EquipUnit reports full equipment. It is then sent to the building's rally point or steps
 * out. The building leaving the open status ends the action, both in Advance and through
 * IsStillValid.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionEquip : ActionBuilding
    {
        /// <summary>
        /// Not saved, so a reloaded action shows "get equipment" until its next Advance sets the
        /// flag again.
        /// </summary>
        [NonSerialized]
        public bool isWaiting;

        public ActionEquip(Unit unit, Building building) : base()
        {
            type = Action.Type.equip;
            this.unit = unit;
            this.building = building;
            buildingPoint = building.point;
            isWaiting = false;
        }

        override public void Advance(float stepTime)
        {
            base.Advance(stepTime);

            if (building.status != Building.Status.open)
            {
                Complete();
                return;
            }

            // Cast with as, so barracks holds the building only when it is a StorageBuilding.
            var barracks = building as StorageBuilding;

            // Equipping happens only from a tile next to the building. Otherwise a low-priority
            // move is queued ahead of this action, passing the unit's defensive stance along.
            if (!Point.NextTo(unit.point, building.point))
            {
                unit.InsertMoveNextTo(unit.point, building.point,
                    ActionMoveTo.MovePriority.low, 0.5f, this, unit.stance == Unit.Stance.defensive
                    );

                return;
            }
            // Every stored non-supply mat type is removed by asking for the pack's whole capacity,
            // so no carried amount can exceed the request; supplies stay in the pack.
            for (int i = MatManager.NumOfMatTypes() - 1; i >= 0; i--)
            {
                if (unit.mats.NumOfMats(i, MatContainer.MatAmountParam.stored) > 0
                    && !MatManager.instance.blueprints[i].isSupply)
                {
                    unit.mats.RemoveMats((Mats.Type)i, unit.mats.capacity);
                }
            }

            bool isEquipped = EquipUnit(unit, barracks);
            // A unit with a workplace finishes here, whether or not EquipUnit equipped it fully.
            if (unit.GetWorkplace() != null) // work at an item factory
            {
                Complete();
                return;
            }

            // Set before the check, so a unit still missing equipment shows "waiting for
            // equipment" and tries again on its next step.
            isWaiting = true;
            if (isEquipped)
            {
                Complete();

                // A rally point that differs from the building's own point sends the unit there.
                // Housekeepers, and buildings whose rally point is their own point, make the unit
                // step out instead. Both calls receive whether Shift is not held.
                if (building.rallyPoint != building.point && unit.type != Unit.Type.housekeeper)
                {
                    unit.RallyTo(building.rallyPoint, !Settings.ShiftPressed());
                }
                else
                {
                    unit.StepOut(!Settings.ShiftPressed());
                }
            }
        }
        /// <summary>
        /// Returns false if any item type is still missing after one piece of it has been requested
        /// from storage. This covers each type the storage has enabled, the unit should equip and
        /// the tech allows. Ammunition and bandage refills never affect the result.
        /// </summary>
        static public bool EquipUnit(Unit unit, StorageBuilding storage)
        {
            bool isEquipped = true;
            for (int i = MatManager.NumOfMatTypes() - 1; i >= 0; i--) // equipment first
            {
                if (storage.storage.enabled[i]
                    && unit.ShouldEquip((Mats.Type)i)
                    && Tech.instance.TechIsUnlocked(MatManager.instance.blueprints[i].dependsOnTech)
                    )
                {
                    // Equipment is added only when exactly one piece came out of storage. If
                    // storage was empty, the unit stays without it and the check below marks it
                    // unequipped.
                    if (storage.storage.RemoveMats((Mats.Type)i, 1) == 1)
                    {
                        unit.AddEquipment((Mats.Type)i);
                    }

                    if (storage.storage.enabled[i] && !unit.HasEquipment((Mats.Type)i) && unit.ShouldEquip((Mats.Type)i))
                    {
                        isEquipped = false;
                    }
                }
            }

            // An empty launcher is reloaded from one available explosives unit to the launcher
            // blueprint's ammo count. A unit without a workplace, with free capacity above 1 and
            // no explosives stored, also gets one explosives unit transferred to carry.
            if (unit.HasEquipment(Mats.Type.granadeLauncher))
            {
                if (unit.granades == 0 && storage.storage.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.available) > 0)
                {
                    storage.storage.RemoveMats(Mats.Type.explosives, 1);
                    unit.granades = MatManager.instance.blueprints[(int)Mats.Type.granadeLauncher].ammo;
                }
                if (unit.GetWorkplace() == null 
                        && unit.mats.TotalFreeCapacity() > 1
                        && unit.mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
                {
                    MatContainer.TransferMats(storage.storage, unit.mats, Mats.Type.explosives, 1);
                }
            }

            // Same scheme for a rifle: one ammo box refills empty bullets, and a unit without a
            // workplace and with room carries one box if it holds none.
            if (unit.HasEquipment(Mats.Type.rifle))
            {
                if (unit.bullets == 0 && storage.storage.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.available) > 0)
                {
                    storage.storage.RemoveMats(Mats.Type.ammoBox, 1);

                    unit.bullets = MatManager.instance.blueprints[(int)Mats.Type.rifle].ammo;
                }
                if (unit.GetWorkplace() == null
                        && unit.mats.TotalFreeCapacity() > 1
                        && unit.mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0)
                {
                    MatContainer.TransferMats(storage.storage, unit.mats, Mats.Type.ammoBox, 1);
                }
            }

            if (unit.HasEquipment(Mats.Type.bow))
            {
                if (unit.arrows == 0 && storage.storage.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.available) > 0)
                {
                    storage.storage.RemoveMats(Mats.Type.quiver, 1);

                    unit.arrows = MatManager.instance.blueprints[(int)Mats.Type.quiver].ammo;
                }
                if (unit.GetWorkplace() == null
                        && unit.mats.TotalFreeCapacity() > 1
                        && unit.mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0)
                {
                    MatContainer.TransferMats(storage.storage, unit.mats, Mats.Type.quiver, 1);
                }
            }

            // A transfer of one bandage is attempted for any unit without a workplace that has
            // room and carries none, regardless of its weapons.
            if (unit.GetWorkplace() == null
                        && unit.mats.TotalFreeCapacity() > 1
                        && unit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
            {
                MatContainer.TransferMats(storage.storage, unit.mats, Mats.Type.bandage, 1);
            }
            return isEquipped;
        }

        override public string InfoText()
        {
            if (isWaiting)
            {
                return Localize.Translate("waiting for equipment");
            }
            return Localize.Translate("get equipment");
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
        /// A missing or non-open building makes the action invalid; otherwise the base rules
        /// decide.
        /// </summary>
        public override bool IsStillValid()
        {
            if (building == null || building.status != Building.Status.open)
            {
                return false;
            }
            return base.IsStillValid();
        }
    }
}
