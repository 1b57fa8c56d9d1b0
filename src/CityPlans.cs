/*
 * Holds the city plans and their UI lines. Each CityPlan is an ordered list of building types that
 * CityHallBuilding walks by index, and CityPlans exposes them through a static instance assigned
 * in Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class CityPlan : MonoBehaviour
    {
        public CityPlanLine planLine;
        public Building.Type[] planOrder;
        public string planName;
        public int planIndex;
    }
    public class CityPlans : MonoBehaviour
    {
        public static CityPlans instance;
        public CityPlan[] plans;
        public GameObject planLinePrefab;

        /// <summary>
        /// Clones planLinePrefab under the prefab's own parent once per plan, fills it and links it
        /// back. plans[i].planLine therefore exists only after Start has run, and instance is null
        /// until then.
        /// </summary>
        void Start()
        {
            instance = this;
            for (int i = 0; i < plans.Length; i++)
            {
                GameObject goA = Instantiate(planLinePrefab, planLinePrefab.transform.parent);
                CityPlanLine lineA = goA.GetComponent<CityPlanLine>();
                lineA.Fill(plans[i]);
                plans[i].planLine = lineA;
                goA.SetActive(true);
            }
        }

        /// <summary>
        /// Refreshes tick marks only when the selected building is a city hall, and only for plans
        /// whose popup is open. Popup child 0 is skipped, so child i stands for plan entry i - 1,
        /// and its child at index 6 is shown when Completion marks that entry done.
        /// </summary>
        public void UpdateCheckboxes()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            if (Select.instance.selectedBuilding.type != Building.Type.cityHall)
            {
                return;
            }
            CityHallBuilding hall = (CityHallBuilding) Select.instance.selectedBuilding;
            for (int p = 0; p < plans.Length; p++)
            {
                if (plans[p].planLine.popup.gameObject.activeSelf)
                {
                    bool[] completion = hall.Completion(p);
                    for (int i = 1; i < plans[p].planLine.popup.childCount; i++)
                    {
                        plans[p].planLine.popup.GetChild(i).GetChild(6).gameObject.SetActive(completion[i - 1]);
                    }
                }
            }
        }
        /// <summary>
        /// Shows the selection image only on the line whose index matches; -1 or an out-of-range
        /// index clears them all.
        /// </summary>
        public void SetIndex(int index)
        {
            for (int p = 0; p < plans.Length; p++)
            {
                plans[p].planLine.selectedImg.SetActive(index == p);
            }
        }
    }
}
