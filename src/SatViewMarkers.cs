using UnityEngine;

namespace Brinetor
{
    public partial class SatView
    {
        /// <summary>
        /// Picks the unit marker's material from the units on the tile (seated nukes count): a
        /// nuke first, then a vehicle, then a soldier (any military unit), else housekeepers;
        /// the selected variant when any of them is selected.
        /// </summary>
        void SetMat(SatUnit satUnit, Point point)
        {
            Unit[] onTile = UnitManager.instance.UnitsOnTileSatView(point);

            bool nuke = false;
            bool vehicle = false;
            bool soldier = false;
            bool selected = false;
            foreach (Unit unit in onTile)
            {
                nuke |= unit.HasNuke();
                vehicle |= unit.GetBlueprint().isVehicle;
                soldier |= !unit.GetBlueprint().isNonMilitary;
                selected |= Select.instance.selectedUnits.Contains(unit);
            }

            Material material;
            if (nuke)
            {
                material = nukeMat;
            }
            else if (vehicle)
            {
                material = selected ? vehicleSelectedMat : vehicleUnSelectedMat;
            }
            else if (soldier)
            {
                material = selected ? soldierSelectedMat : soldierUnSelectedMat;
            }
            else
            {
                material = selected ? housekeeperSelectedMat : housekeeperUnSelectedMat;
            }

            satUnit.meshRenderer.material = material;
        }
    }
}
