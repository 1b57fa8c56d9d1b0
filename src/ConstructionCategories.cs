/*
 * Runs the construction category bar. Click shows only the panel for the chosen category, and only
 * if at least one of its items is active; it hides the rest and leaves demolition mode. On each
 * FixedUpdate, each category's icon is shown when any blueprint in it has a dependent tech that is
 * unlocked. Its "new" star is shown when such a building has a build count of zero or less.
 * Blueprints whose dependent tech is none never count as unlocked here.
 */
using UnityEngine;

namespace Brinetor
{
    public class ConstructionCategories : MonoBehaviour
    {

        public SwitchActive[] categories;
        public GameObject[] newStars;
        public GameObject[] categoryIcons;

        public void Click(int category)
        {
            Construction.instance.StopDemolishing();

            foreach (SwitchActive sa in categories)
            {
                if (category == (int)sa.category)
                {
                    // A panel whose items are all inactive, for example every building locked or
                    // left out of the demo, is not opened.
                    bool empty = true;

                    for (int i = 0; i < sa.transform.childCount; i++)
                    {
                        if (sa.transform.GetChild(i).gameObject.activeSelf)
                        {
                            empty = false;
                            break;
                        }
                    }


                    sa.gameObject.SetActive(!empty);
                }
                else
                {
                    sa.gameObject.SetActive(false);
                }
            }
        }

        private void FixedUpdate()
        {
            for (int i = 0; i < categories.Length; i++)
            {
                bool isAnyUnlocked = false;

                bool isAnyUnchecked = false;


                // Starts at 1 to skip blueprint slot 0. The break stops the scan once one new
                // building is found, since both flags are then already true.
                for (int q = 1; q < BuildingManager.instance.blueprints.Length; q++)
                {
                    BuildingBlueprint buildingBlueprint = BuildingManager.instance.blueprints[q];
                    if ((int)buildingBlueprint.constructionCategory == i)
                    {
                        //is there any unlocked construction in this category?
                        if (buildingBlueprint.dependentTech != Tech.TechType.none && Tech.TechUnlocked(BuildingManager.instance.blueprints[q].dependentTech))
                        {
                            isAnyUnlocked = true;

                            //is there any unchecked construction in this category?
                            if (ListsMenu.instance.buildCounts[q] <= 0)
                            {
                                isAnyUnchecked = true;
                                break;
                            }
                        }
                    }
                }

                categoryIcons[i].SetActive(isAnyUnlocked);
                newStars[i].SetActive(isAnyUnchecked);
            }
        }
    }
}
