/*
 * Represents one square block of the map, areaSize tiles per side, identified by its AreaPoint. It
 * keeps lists of buildings, construction sites, units, houses, enemies and hives, any of which may
 * be null, and every query here treats null the same as empty. Ground and water meeting points
 * with eight links and link costs describe how the block connects for each movement kind.
 * DrawBlood flags the area and registers it in the simulation's active areas; the remaining
 * methods answer questions for spawning bugs and giants, score terrain, and total the enemy
 * strength found at its enemy points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    public class Area
    {
        /// <summary>
        /// Tiles per side; PointToArea divides by it and AreaToPoint multiplies by it.
        /// </summary>
        public static int areaSize = 16;

        public AreaPoint areaPoint;

        public List<Building> buildings;
        public List<Building> constructionSites;
        public List<Unit> units;
        public List<Point> houses;
        public List<Point> enemies;
        public List<Point> hives;
        /// <summary>
        /// Compared with Point.SquareDist, so this is a squared-distance threshold, not a plain
        /// distance.
        /// </summary>
        public static int minGiantSpawnSeparation = 150;
        public static float minEnemPresenceGiantSpawn = 1000;

        public Point groundMeeting;
        /// <summary>
        /// Sized for eight links, each with its cost at the same index in groundLinkCosts; the
        /// water arrays follow the same layout.
        /// </summary>
        public Point[] groundLinks;
        public float[] groundLinkCosts;

        public Point waterMeeting;
        public Point[] waterLinks;
        public float[] waterLinkCosts;

        bool bloodDrawn = false;   

        /// <summary>
        /// Adds the area to activeAreas only when its key is missing, so calling it twice does not
        /// add the key a second time.
        /// </summary>
        public void DrawBlood()
        {
            bloodDrawn = true;
            if(!SimManager.instance.sim.areas.activeAreas.ContainsKey(areaPoint))
            {
                SimManager.instance.sim.areas.activeAreas.Add(areaPoint, this);
            }           
        }

        public void ResetBlood()
        {
            // Only the flag is cleared; the entry in activeAreas is left in place.
            bloodDrawn = false;
        }

        public bool IsBlooded()
        {
            return bloodDrawn;
        }

        public Area(AreaPoint areaPoint)
        {
            this.areaPoint = areaPoint;
            groundLinks = new Point[8];
            groundLinkCosts = new float[8];

            waterLinks = new Point[8];
            waterLinkCosts = new float[8];
        }

        public static AreaPoint PointToArea(Point point)
        {
            // Integer division maps a tile to its block: point (37, 5) gives area (2, 0).
            return new AreaPoint(point.x / areaSize, point.y / areaSize);
        }

        public static Point AreaToPoint(AreaPoint area)
        {
            // Returns the block's lowest-coordinate tile, e.g. area (2, 0) gives point (32, 0).
            return new Point(area.x * areaSize, area.y * areaSize);
        }       

        public override int GetHashCode()
        {
            // Hashes by coordinates, so two Area objects for the same block hash alike.
            return areaPoint.GetHashCode();
        }

        public bool NoIndicator()
        {
            // True only when buildings, units and enemies are all empty; houses, hives and
            // construction sites are not considered.
            if (buildings == null || buildings.Count == 0)
                if (units == null || units.Count == 0)
                    if (enemies == null || enemies.Count == 0)
                        return true;
            return false;
        }

        public bool HasSelectedUnit()
        {
            if (units == null)
                return false;
            if (units.Count == 0)
                return false;

            // Checks each selected unit against this area's unit list in turn and stops at the
            // first match.
            for (int i = 0; i < Select.instance.selectedUnits.Count; i++)
            {
                if (units.Contains(Select.instance.selectedUnits[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts every tile in the block into five slots: 0 city, 1 tree or forest, 2 tiles
        /// passing a Surrounded4ByAny check, 3 grass, 4 hill; tiles with no biome or another type
        /// are skipped.
        /// </summary>
        public int[] StartingValues(Point center, int maxHouseDist)
        {
            int[] resoults = new int[5];

            for (int x = areaPoint.x * areaSize; x < areaPoint.x * areaSize + areaSize; x++)
            {
                for (int y = areaPoint.y * areaSize; y < areaPoint.y * areaSize + areaSize; y++)
                {
                    Point p = new Point(x, y);
                    Biome b = Grid.instance.GetBiome(p);
                    if (b == null)
                        continue;
                    if (b.type == Biome.BiomeType.water)
                    {
                        // A water tile adds one to slot 2 if any of these five checks passes, and
                        // nothing otherwise; the checks are made at the point shifted by
                        // Grid.instance.offSet.
                        if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 3))
                        {
                            resoults[2] += 1;
                            continue;
                        }
                        else if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 2))
                        {
                            resoults[2] += 1;
                            continue;
                        }
                        else if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 5))
                        {
                            resoults[2] += 1;
                            continue;
                        }
                        else if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 1))
                        {
                            resoults[2] += 1;
                            continue;
                        }
                        else if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 4))
                        {
                            resoults[2] += 1;
                            continue;
                        }
                        continue;
                    }
                    if (b.type == Biome.BiomeType.desert || b.type == Biome.BiomeType.arid || b.type == Biome.BiomeType.snow)
                    {
                        if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 0))
                        {
                            resoults[2] += 1;
                            continue;
                        }
                        continue;
                    }

                    if (b.type == Biome.BiomeType.grass)
                    {
                        // A grass tile always adds to slot 3 and can also add to slot 2.
                        if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 0))
                            resoults[2]++;
                        resoults[3]++;
                        continue;
                    }

                    if (b.type == Biome.BiomeType.tree)
                    {
                        resoults[1] += 1;
                        continue;
                    }
                    if (b.type == Biome.BiomeType.hill)
                    {
                        resoults[4]++;
                        continue;
                    }
                    if (b.type == Biome.BiomeType.forest)
                    {
                        resoults[1] += 1;
                        continue;
                    }

                    if (b.type == Biome.BiomeType.city)
                    {
                        resoults[0]++;
                        continue;
                    }
                }


            }

            return resoults;
        }

        public bool EnemyEradicated()
        {
            // Up to five enemy points still count as eradicated, but any hive does not: five
            // points and no hives gives true, six gives false.
            if ((enemies != null && enemies.Count > 5) || (hives != null && hives.Count > 0))
                return false;
            return true;
        }

        public float EnemyTotalCount()
        {
            if (enemies == null)
                return 0;
            float total = 0;
            for (int i = enemies.Count - 1; i >= 0; i--)
            {
                // Enemy points with no entry in simData.enemies add nothing; every value in a
                // found array is summed.
                if (SimManager.instance.sim.simData.enemies.TryGetValue(enemies[i], out float[] ph))
                {
                    for (int j = 0; j < ph.Length; j++)
                    {
                        total += ph[j];
                    }
                }
            }
            return total;
        }

        public float[] EnemyTypeCounts()
        {
            float[] total = new float[EnemyManager.numOfEnemyTypes];
            if (enemies == null)
                return total;
            foreach (Point p in enemies)
            {
                if (SimManager.instance.sim.simData.enemies.TryGetValue(p, out float[] ph))
                {
                    // Reads numOfEnemyTypes values from each array, so each stored array needs at
                    // least that many entries.
                    for (int j = 0; j < EnemyManager.numOfEnemyTypes; j++)
                    {
                        total[j] += ph[j];
                    }
                }
            }
            return total;
        }

        public bool CanSpawnNewBugs()
        {
            // Spawning needs at least one house and a ground meeting point.
            if (houses == null || houses.Count == 0)
                return false;
            if (groundMeeting == null)
                return false;

            return true;
        }

        public bool CanContinueSpawnNewBugs()
        {
            // Spawning stops once the area has any building or unit, any house reports Liberation
            // of 100 or more, or any bug attack's flood has already reached the ground meeting
            // point.
            if (buildings != null)
            {
                if (buildings.Count > 0)
                    return false;
            }

            if (units != null)
            {
                if (units.Count > 0)
                    return false;
            }

            if (houses != null)
            {
                foreach (Point p in houses)
                {
                    if (BuildingManager.instance.Liberation(p) >= 100)
                        return false;
                }
            }

            if (groundMeeting != null)
            {
                foreach (BugAttack bugAttack in SimManager.instance.sim.simData.bugAttacks)
                {
                    if (bugAttack.flood.costSoFar.ContainsKey(groundMeeting))
                        return false;
                }
            }

            return true;
        }



        /// <summary>
        /// A giant may spawn only where nothing of the area's own has health left, no living giant
        /// is inside the separation threshold from the block's corner point, and the horde at the
        /// enemy points totals more than minEnemPresenceGiantSpawn.
        /// </summary>
        public bool CanSpawnNewGiant()
        {
            if (groundMeeting == null)
                return false;

            if (buildings != null)
            {
                foreach (Building b in buildings)
                {
                    if (b.Health() > 0)
                        return false;
                }
            }
            if (units != null)
            {
                foreach (Unit u in units)
                {
                    if (u.Health() > 0)
                        return false;
                }
            }


            Point p2 = AreaToPoint(areaPoint);
            foreach (Giant g in SimManager.instance.sim.simData.giants)
            {
                if (g.Health() <= 0)
                    continue;
                if (Point.SquareDist(g.point, p2) < minGiantSpawnSeparation)
                    return false;
            }

            if (enemies != null)
            {
                float enemPresent = 0;
                foreach (Point enemyPoint in enemies)
                {
                    enemPresent += SimManager.instance.sim.horde.NumOfEnemies(enemyPoint);
                }
                // The comparison is strict: a total of exactly 1000 does not allow a spawn.
                if (enemPresent > minEnemPresenceGiantSpawn)
                    return true;
                return false;
            }

            return false;

        }

        public bool AttackableByGiant()
        {
            if (groundMeeting == null)
                return false;

            // More than 20 units make the area a target even with no buildings.
            if (units != null && units.Count > 20)
                return true;

            if (buildings == null)
                return false;

            for (int i = 0; i < buildings.Count; i++)
            {
                // Otherwise one living building whose blueprint has bugsAtack set is enough.
                if (buildings[i].Health() > 0)
                    if (buildings[i].GetBlueprint().bugsAtack)
                        return true;
            }
            return false;
        }

    }
}
