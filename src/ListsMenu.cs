using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Lists the buildings. buildCounts holds how many of each type stand (sites included), indexed
    /// by Building.Type; 0 marks a type as new in the construction menu.
    /// </summary>
    public class ListsMenu : MonoBehaviour
    {
        public static ListsMenu instance;

        public int[] buildCounts;

        void Awake()
        {
            instance = this;
            buildCounts = new int[Utils.NumOfBuildingTypes()];
        }

        void Update()
        {
            // The building list is only read while no step is changing it.
            if (!SimManager.instance.SimIsLoaded() || SimManager.instance.SimIsRunning())
                return;

            int[] counts = new int[buildCounts.Length];
            foreach (Building building in SimManager.instance.sim.safeListBuildings)
            {
                counts[(int)building.type]++;
            }
            buildCounts = counts;
        }
    }
}
