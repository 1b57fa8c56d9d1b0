using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The view of one building, on the root of its pooled prefab; also the construction ghost.
    /// Roads and walls have star objects, arms toward the neighbours they join.
    /// </summary>
    public class BuildingObject : MonoBehaviour, IPoolable
    {
        public Building building;
        /// <summary>
        /// Where the workers stand, by worker index.
        /// </summary>
        public Transform[] workPositions;
        /// <summary>
        /// Arms toward the neighbours north, east, south and west.
        /// </summary>
        public GameObject[] starObjects;
        public MeshRenderer meshRenderer;
        public bool isGhost;

        public ObjectPool objectPool { get; set; }

        // North, east, south, west: the directions of the star objects, and of the yaw 0, 90,
        // 180 and 270 degrees.
        static readonly int[] dirX = { 0, 1, 0, -1 };
        static readonly int[] dirY = { 1, 0, -1, 0 };

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
            building = null;
            isGhost = false;
            HideAllStarObjects();
        }

        public void HideAllStarObjects()
        {
            if (starObjects == null)
            {
                return;
            }
            foreach (GameObject star in starObjects)
            {
                star.SetActive(false);
            }
        }

        /// <summary>
        /// Shows an arm toward each neighbour that a road joins (or a wall, for a wall): built
        /// ones, and for a ghost also the tiles of the line being placed.
        /// </summary>
        public void UpdateStarObjects(Point point, BuildingBlueprint blueprint)
        {
            if (starObjects == null)
            {
                return;
            }
            for (int i = 0; i < starObjects.Length && i < 4; i++)
            {
                Point neighbour = Neighbour(point, i);
                bool joins = false;

                Building other = BuildingManager.instance.GetBuilding(neighbour, false);
                if (other != null)
                {
                    BuildingBlueprint otherBlueprint = other.GetBlueprint();
                    joins = (blueprint.functionRoad && otherBlueprint.functionRoad) || (blueprint.functionWall && otherBlueprint.functionWall);
                }
                if (isGhost && Construction.instance != null && Construction.instance.starObjects.Contains(neighbour))
                {
                    joins = true;
                }

                starObjects[i].SetActive(joins);
            }
        }

        /// <summary>
        /// Turns a bridge to span from bank to bank: along y when the tiles north and south are
        /// land, otherwise along x.
        /// </summary>
        public void OrientBridge(Point point)
        {
            if (!IsBiome(Neighbour(point, 0), Biome.BiomeType.water) && !IsBiome(Neighbour(point, 2), Biome.BiomeType.water))
            {
                transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            }
            else
            {
                transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            }
        }

        /// <summary>
        /// Turns the building to face the first neighbour (north, east, south, west) of the given
        /// biome, as a port faces the water.
        /// </summary>
        public void OrientOnEdge(Point point, Biome.BiomeType biomeType)
        {
            for (int i = 0; i < 4; i++)
            {
                if (IsBiome(Neighbour(point, i), biomeType))
                {
                    transform.rotation = Quaternion.Euler(0f, i * 90f, 0f);
                    return;
                }
            }
        }

        static Point Neighbour(Point point, int direction)
        {
            int x = point.x + dirX[direction];
            return new Point(((x % Grid.mapWidth) + Grid.mapWidth) % Grid.mapWidth, point.y + dirY[direction]);
        }

        static bool IsBiome(Point point, Biome.BiomeType biomeType)
        {
            Biome biome = Grid.instance.GetBiome(point);
            return biome != null && biome.type == biomeType;
        }
    }
}
