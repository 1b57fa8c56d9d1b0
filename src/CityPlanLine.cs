using TMPro;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// One city plan in the city hall's list. The popup's child 0 is its header and child i the
    /// plan's entry i - 1, whose child 0 names the building and child 6 is the check mark
    /// (CityPlans.UpdateCheckboxes).
    /// </summary>
    public class CityPlanLine : MonoBehaviour
    {
        public Transform popup;
        public GameObject selectedImg;

        // The plan shown.
        CityPlan plan;

        /// <summary>
        /// Names the plan and gives the popup one row an entry, copies of its first row.
        /// </summary>
        public void Fill(CityPlan plan)
        {
            this.plan = plan;
            GetComponent<TMP_Text>().text = Localize.Translate(plan.planName);
            GameObject row = popup.GetChild(1).gameObject;
            while (popup.childCount < plan.planOrder.Length + 1)
            {
                Instantiate(row, popup);
            }
            for (int i = 0; i < plan.planOrder.Length; i++)
            {
                Transform entry = popup.GetChild(i + 1);
                entry.GetChild(0).GetComponent<TMP_Text>().text = BuildingManager.instance.blueprints[(int)plan.planOrder[i]].TranslatedNameSingular();
                entry.GetChild(6).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The line's button: the selected city hall follows this plan from its next decision.
        /// Without a selected hall the click does nothing.
        /// </summary>
        public void Click()
        {
            CityHallBuilding hall = Select.instance.selectedBuilding as CityHallBuilding;
            if (hall == null)
            {
                return;
            }
            hall.planIndex = plan.planIndex;
            CityPlans.instance.SetIndex(plan.planIndex);
        }

        /// <summary>
        /// The pointer over the line shows its popup, with the selected hall's ticks.
        /// </summary>
        public void ShowPopup(bool show)
        {
            popup.gameObject.SetActive(show);
            if (show)
            {
                CityPlans.instance.UpdateCheckboxes();
            }
        }
    }
}
