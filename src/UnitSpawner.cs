using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Gives every unit of the sim its UnitObject, from the pool of its blueprint and armor, and
    /// takes it back when the unit is gone. The sim fills newBorns and toRemove during its step;
    /// they are worked off between steps.
    /// </summary>
    public class UnitSpawner : MonoBehaviour
    {
        public Transform master;
        /// <summary>
        /// Pools of the weapon objects, by Mats.Type; a missing pool means no weapon object.
        /// </summary>
        public ObjectPool[] equipmentPools;

        public Dictionary<int, UnitObject> spawned = new Dictionary<int, UnitObject>();
        public List<Unit> newBorns = new List<Unit>();
        public List<Unit> toRemove = new List<Unit>();
        List<Unit> equipmentChanged = new List<Unit>();

        void Update()
        {
            if (SimManager.instance.sim == null || SimManager.instance.SimIsRunning())
            {
                return;
            }

            foreach (Unit unit in toRemove)
            {
                Despawn(unit);
            }
            toRemove.Clear();

            foreach (Unit unit in newBorns)
            {
                Spawn(unit);
            }
            newBorns.Clear();

            // Units that came without passing newBorns (a loaded game) get their view here.
            List<Unit> units = SimManager.instance.sim.safeListUnits;
            for (int i = 0; i < units.Count; i++)
            {
                if (!spawned.ContainsKey(units[i].ID) && units[i].Health() > 0f)
                {
                    Spawn(units[i]);
                }
            }

            foreach (Unit unit in equipmentChanged)
            {
                if (spawned.TryGetValue(unit.ID, out UnitObject unitObject))
                {
                    // A new type (veteran, elite) or armor can need another prefab.
                    if (unitObject.objectPool != Pool(unit))
                    {
                        Despawn(unit);
                        Spawn(unit);
                    }
                    else
                    {
                        SetWeapons(unitObject);
                    }
                }
            }
            equipmentChanged.Clear();
        }

        /// <summary>
        /// Called from the sim when a unit's type or equipment changed; the view follows between
        /// steps.
        /// </summary>
        public void UpdateEquipment(Unit unit)
        {
            if (!equipmentChanged.Contains(unit))
            {
                equipmentChanged.Add(unit);
            }
        }

        /// <summary>
        /// On a load every view goes back to its pool; the loaded game's units get theirs anew.
        /// </summary>
        public void Clear()
        {
            foreach (UnitObject unitObject in new List<UnitObject>(spawned.Values))
            {
                Despawn(unitObject.unit);
            }
            newBorns.Clear();
            toRemove.Clear();
            equipmentChanged.Clear();
        }

        /// <summary>
        /// The underline shows under the selected units.
        /// </summary>
        public void ChangeUnderlineOverlay()
        {
            foreach (UnitObject unitObject in spawned.Values)
            {
                SetUnderline(unitObject);
            }
        }

        void SetUnderline(UnitObject unitObject)
        {
            // The overlay style: off shows none, on shows every unit's, else the selected ones'.
            Overlays.UnderlineStyle style = Overlays.instance == null ? Overlays.UnderlineStyle.health : Overlays.instance.underline;
            bool show = style == Overlays.UnderlineStyle.on || (style != Overlays.UnderlineStyle.off && Select.instance.selectedUnits.Contains(unitObject.unit));
            if (unitObject.underline.activeSelf != show)
            {
                unitObject.underline.SetActive(show);
            }
        }

        ObjectPool Pool(Unit unit)
        {
            ObjectPool[] pools = unit.GetBlueprint().armorPools;
            return pools[Mathf.Min(unit.ArmorEquipmentIndex(), pools.Length - 1)];
        }

        void Spawn(Unit unit)
        {
            if (spawned.ContainsKey(unit.ID))
            {
                return;
            }

            Vector3 position = new Vector3(unit.worldX, 0f, unit.worldZ) + Ground.instance.patch.EdgeSituationAddVector(unit.worldX);
            GameObject go = Pool(unit).Request(master);
            go.transform.position = position;

            UnitObject unitObject = go.GetComponent<UnitObject>();
            unitObject.unit = unit;
            spawned.Add(unit.ID, unitObject);
            // A pooled object comes back with the animation of the unit it showed before.
            unitObject.objectActionMove.SetUnknownAnimation();

            SetWeapons(unitObject);
            SetUnderline(unitObject);
        }

        void Despawn(Unit unit)
        {
            if (!spawned.TryGetValue(unit.ID, out UnitObject unitObject))
            {
                return;
            }

            ReturnWeapon(ref unitObject.weaponMelee);
            ReturnWeapon(ref unitObject.weaponRanged);
            unitObject.objectPool.Return(unitObject.gameObject);
            spawned.Remove(unit.ID);
        }

        /// <summary>
        /// Hangs the unit's best melee and ranged weapon on it, stowed; UnitObjectMove takes them
        /// in hand when they are used.
        /// </summary>
        void SetWeapons(UnitObject unitObject)
        {
            ReturnWeapon(ref unitObject.weaponMelee);
            ReturnWeapon(ref unitObject.weaponRanged);

            Mats.Type melee = unitObject.unit.MeleeWeapon();
            if (melee != Mats.Type.none)
            {
                unitObject.weaponMelee = RequestWeapon(melee, unitObject.backpackMaster);
            }

            Mats.Type ranged = unitObject.unit.RangedWeapon();
            if (ranged != Mats.Type.none)
            {
                unitObject.weaponRanged = RequestWeapon(ranged, unitObject.shoulderMaster);
            }
        }

        GameObject RequestWeapon(Mats.Type type, Transform parent)
        {
            if (equipmentPools == null || (int)type >= equipmentPools.Length || equipmentPools[(int)type] == null)
            {
                return null;
            }

            GameObject weapon = equipmentPools[(int)type].Request(parent);
            weapon.transform.localPosition = EquipmentManager.instance.GetBlueprint(type).stowedPos;
            weapon.transform.localRotation = EquipmentManager.instance.GetBlueprint(type).stowedRot;
            return weapon;
        }

        static void ReturnWeapon(ref GameObject weapon)
        {
            if (weapon != null)
            {
                weapon.GetComponent<IPoolable>().objectPool.Return(weapon);
                weapon = null;
            }
        }
    }
}
