using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// One city plan in the city hall's list. The popup's child 0 is its header and child i the
    /// plan's entry i - 1, whose child 6 is the check mark (CityPlans.UpdateCheckboxes).
    /// </summary>
    public class CityPlanLine : MonoBehaviour
    {
        public Transform popup;
        public GameObject selectedImg;

        // The plan shown.
        CityPlan plan;

        public void Fill(CityPlan plan)
        {
            this.plan = plan;
        }
    }
}
