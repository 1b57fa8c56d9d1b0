/*
 * Holds the production filter items and production building items made by Construction.Init, along
 * with the chosen filter material. UpdateFilters runs on each FixedUpdate and after SetFilterMat.
 * It shows filter items whose material tech is unlocked, and shows production buildings that are
 * unlocked and produce or use the chosen material. It also stars each filter material that an
 * unlocked, never-built building produces or uses. Show and Hide place and toggle the building
 * info panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class ConstructionMenu : MonoBehaviour
    {
        public static ConstructionMenu instance;

        public Mats.Type filterMat = Mats.Type.wood;

        public BuildingInfoPanel infoPanel;

        public ConstrFilterMatItem[] productionFilter;
        public ConstructItem[] productionBuildings;

        void Start()
        {
            // Set in Start, so Construction.Init must not run before this.
            instance = this;
        }

        public void SetFilterMat(Mats.Type filterMat)
        {
            this.filterMat = filterMat;

            // Starts at 1 because slot 0 of productionFilter is never filled.
            for (int i = 1; i < productionFilter.Length; i++)
            {
                productionFilter[i].ShowIcon(MatManager.instance.matOrder[i] == filterMat);
            }

            UpdateFilters();
        }

        private void FixedUpdate()
        {
            UpdateFilters();
        }

        public void UpdateFilters()
        {
            for (int q = 0; q < productionFilter.Length; q++)
            {
                if (productionFilter[q] != null)
                {
                    MatBlueprint bpt = MatManager.instance.blueprints[(int)productionFilter[q].type];

                    productionFilter[q].gameObject.SetActive(Tech.TechUnlocked(bpt.dependsOnTech));

                    if (GameManager.instance.isDemo)
                    {
                        if (!bpt.isInDemo)
                        {
                            productionFilter[q].gameObject.SetActive(false);
                        }
                    }

                    // Each star is reset here and set again by the building loop below, so it
                    // follows the current build counts.
                    productionFilter[q].showStar = false;
                }
            }

            for (int i = 0; i < productionBuildings.Length; i++)
            {
                bool active = false;

                if (productionBuildings[i] != null)
                {
                    BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)productionBuildings[i].buildingType];

                    if (Tech.TechUnlocked(blueprint.dependentTech))
                    {
                        // A building can match several filter materials. It is shown only when one
                        // of them is the chosen filterMat, but it can star each of them.
                        for (int j = 1; j < productionFilter.Length; j++)
                        {
                            Mats.Type filter = MatManager.instance.matOrder[j];

                            if (blueprint.ProducesMat(productionFilter[j].type) || blueprint.ConsumesMat(productionFilter[j].type))
                            {
                                if (filter == filterMat)
                                {
                                    active = true;
                                }

                                if (ListsMenu.instance.buildCounts[(int)blueprint.type] == 0)
                                {
                                    productionFilter[j].showStar = true;
                                }
                            }
                        }
                    }

                    // In a demo, buildings not in the demo stay hidden even when they match the
                    // filter.
                    if (GameManager.instance.isDemo)
                    {
                        if (!blueprint.isInDemo)
                        {
                            active = false;
                        }
                    }

                    productionBuildings[i].gameObject.SetActive(active);
                }
            }

            for (int i = 0; i < productionFilter.Length; i++)
            {
                if (productionFilter[i] != null)
                {
                    productionFilter[i].star.SetActive(productionFilter[i].showStar);
                }
            }
        }

        public void Show(Building.Type type, Vector3 position)
        {
            infoPanel.gameObject.SetActive(true);
            infoPanel.Fill(type);
            infoPanel.transform.position = position;
        }

        public void Hide()
        {
            infoPanel.gameObject.SetActive(false);
        }
    }
}
