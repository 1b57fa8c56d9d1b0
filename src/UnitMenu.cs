using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The panel about the selected units. It draws nothing here.
    /// </summary>
    public class UnitMenu : MonoBehaviour
    {
        public TextMeshProUGUI text;

        // Refreshes the panel from Select.instance.selectedUnits: one unit shows its name and
        // InfoText, several their number.
        public void ShowInfo()
        {
            List<Unit> units = Select.instance.selectedUnits;
            if (units.Count == 0)
            {
                text.text = "";
            }
            else if (units.Count == 1)
            {
                text.text = units[0].GetBlueprint().TranslatedNameSingular() + "\n" + units[0].InfoText();
            }
            else
            {
                text.text = Localize.Translate("{0} units selected", units.Count);
            }
        }

        // The buttons below act on every selected unit they apply to.
        public void SetOffensiveStance()
        {
            foreach (Unit unit in Select.instance.selectedUnits)
            {
                unit.SetOffensiveStance();
            }
        }

        public void SetDefensiveStance()
        {
            foreach (Unit unit in Select.instance.selectedUnits)
            {
                unit.stance = Unit.Stance.defensive;
            }
        }

        public void Resupply()
        {
            foreach (Unit unit in Select.instance.selectedUnits)
            {
                if (unit.Resupplyable())
                {
                    unit.Resupply();
                }
            }
        }

        // Lets the passengers of the selected vehicles off; the driver stays.
        public void DisembarkButDriver()
        {
            foreach (Unit unit in Select.instance.selectedUnits)
            {
                if (unit.CanDisembark())
                {
                    unit.DisembarkButDriver();
                }
            }
        }
    }
}
