using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The surroundings in the patch: a HouseObject for each house, that is each city tile,
    /// ruined or liberated. Tiles whose biome changed (DiffChanged, also from the sim) are looked
    /// at again between sim steps.
    /// </summary>
    public class Environs : MonoBehaviour
    {
        public Transform master;
        public ObjectPool housePool;

        Dictionary<Point, HouseObject> houses = new Dictionary<Point, HouseObject>();
        List<Point> changed = new List<Point>();
        List<Point> toRemove = new List<Point>();

        void Update()
        {
            if (SimManager.instance.sim == null || SimManager.instance.SimIsRunning())
            {
                return;
            }

            foreach (Point point in changed)
            {
                ShowTile(point);
            }
            changed.Clear();
        }

        public void DiffChanged(Point point)
        {
            changed.Add(point);
        }

        public HouseObject GetHouse(Point point)
        {
            houses.TryGetValue(point, out HouseObject house);
            return house;
        }

        /// <summary>
        /// Takes back the houses outside the patch, shows the ones inside and puts each at its
        /// tile for the patch's edge situation.
        /// </summary>
        public void Refresh()
        {
            toRemove.Clear();
            foreach (Point point in houses.Keys)
            {
                toRemove.Add(point);
            }
            foreach (Point point in toRemove)
            {
                ShowTile(point);
            }

            Patch patch = Ground.instance.patch;
            for (int x = patch.center.x - patch.size; x <= patch.center.x + patch.size; x++)
            {
                for (int y = patch.center.y - patch.size; y <= patch.center.y + patch.size; y++)
                {
                    // x runs round the seam of the map.
                    ShowTile(new Point((x + Grid.mapWidth) % Grid.mapWidth, y));
                }
            }
        }

        /// <summary>
        /// The tile gets a house object if it is a city tile in the patch, and loses it otherwise.
        /// </summary>
        void ShowTile(Point point)
        {
            Biome biome = Grid.instance.GetBiome(point);
            bool show = biome != null && biome.type == Biome.BiomeType.city && !Ground.instance.patch.OutOfBounds(point);
            houses.TryGetValue(point, out HouseObject house);

            if (show && house == null)
            {
                house = housePool.Request(master).GetComponent<HouseObject>();
                houses.Add(point, house);
            }
            else if (!show && house != null)
            {
                housePool.Return(house.gameObject);
                houses.Remove(point);
            }

            if (house != null && show)
            {
                house.transform.position = Grid.PointToVec3(point) + Utils.halfVec + Ground.instance.patch.EdgeSituationAddVector(point.x);
            }
        }
    }
}
