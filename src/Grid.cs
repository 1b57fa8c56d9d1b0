using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The map: one biome byte a tile. x wraps around the map, y does not. GetBiome reads the
    /// tile with the game's changes (Diffs) on top; Surrounded4ByAny and IsNarrowRiver read the
    /// map itself, in map coordinates (game point + offSet).
    /// </summary>
    public class Grid : MonoBehaviour
    {
        public enum RelinkType
        {
            none,
            partial,
        }

        // Read into static fields by Pathfinder, AreaPoint and LongPathfinder when they are first
        // used, so a map of another size must set these before that.
        public static int mapWidth = 256;
        public static int mapHeight = 128;

        public static Grid instance;

        // One per BiomeType, indexed by its value
        public Biome[] biomes;

        // The map, one BiomeType value a tile, row by row: tiles[y * mapWidth + x]
        public byte[] tiles;

        // Where the game's tile (0,0) lies on the map
        public Point offSet = new Point(0, 0);

        // Editor: Areas rebuilds its cached links when this is not none, partial only inside
        // x1..x2 and y2..y1 (y2 the lower bound)
        public RelinkType relinkType = RelinkType.none;
        public int x1;
        public int x2;
        public int y1;
        public int y2;

        // The widest water a bridge may span
        const int narrowRiverWidth = 3;

        void Awake()
        {
            instance = this;
        }

        public Biome GetBiome(Point point)
        {
            int step;
            return GetBiome(point, out step);
        }

        /// <summary>
        /// The biome of the tile, null off the map (x below 0 or from mapWidth on, y likewise)
        /// or where the map has no biome. step is the resource units left on the tile.
        /// </summary>
        public Biome GetBiome(Point point, out int step)
        {
            step = 0;
            if (point == null || point.x < 0 || point.x >= mapWidth || point.y < 0 || point.y >= mapHeight)
                return null;

            Biome biome;
            Diff diff = Diffs.GetDiff(point);
            if (diff != null)
            {
                biome = biomes[(int)diff.type];
                step = diff.step;
            }
            else
            {
                biome = biomes[MapType(point.x + offSet.x, point.y + offSet.y)];
                if (biome != null)
                    step = biome.resourceSteps;
            }

            if (biome == null || biome.type == Biome.BiomeType.none)
                return null;
            return biome;
        }

        /// <summary>
        /// True when one of the four orthogonal neighbours of the map point is of type on the map.
        /// </summary>
        public bool Surrounded4ByAny(Point mapPoint, byte type)
        {
            for (int i = 0; i < 4; i++)
            {
                if (MapType(mapPoint.x + Pathfinder.DIRS[i].x, mapPoint.y + Pathfinder.DIRS[i].y) == type)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Like Surrounded4ByAny, but on the game's point and with the game's changes, so a cut
        /// tree no longer counts.
        /// </summary>
        public bool Surrounded4ByRasourceAny(Point point, byte type)
        {
            for (int i = 0; i < 4; i++)
            {
                Biome biome = GetBiome(Neighbour(point, i));
                if (biome != null && (byte)biome.type == type)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for a water tile of the map whose water, across x or across y, is at most
        /// narrowRiverWidth tiles wide between two banks.
        /// </summary>
        public bool IsNarrowRiver(Point mapPoint)
        {
            if (MapType(mapPoint.x, mapPoint.y) != (byte)Biome.BiomeType.water)
                return false;
            return NarrowAlong(mapPoint, 1, 0) || NarrowAlong(mapPoint, 0, 1);
        }

        bool NarrowAlong(Point mapPoint, int dx, int dy)
        {
            int width = 1;
            for (int side = -1; side <= 1; side += 2)
            {
                int k = 1;
                while (MapType(mapPoint.x + side * dx * k, mapPoint.y + side * dy * k) == (byte)Biome.BiomeType.water)
                {
                    k++;
                    width++;
                    if (width > narrowRiverWidth)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The map byte at map coordinates, x wrapped; none above or below the map.
        /// </summary>
        byte MapType(int x, int y)
        {
            if (y < 0 || y >= mapHeight)
                return (byte)Biome.BiomeType.none;
            return tiles[y * mapWidth + WrapX(x)];
        }

        static int WrapX(int x)
        {
            return ((x % mapWidth) + mapWidth) % mapWidth;
        }

        /// <summary>
        /// The neighbour in Pathfinder.DIRS[i], x wrapped; null above or below the map.
        /// </summary>
        static Point Neighbour(Point point, int i)
        {
            int y = point.y + Pathfinder.DIRS[i].y;
            if (y < 0 || y >= mapHeight)
                return null;
            return new Point(WrapX(point.x + Pathfinder.DIRS[i].x), y);
        }

        /// <summary>
        /// The first of the eight neighbours, in Pathfinder.DIRS order, the movement can enter;
        /// null if none.
        /// </summary>
        public static Point Around8PointFirst(Point point, UnitBlueprint.MovementType movementType)
        {
            for (int i = 0; i < Pathfinder.DIRS.Length; i++)
            {
                Point p = Neighbour(point, i);
                if (UnitManager.instance.CanMoveOver(movementType, p))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// The neighbours the movement can enter; empty if none.
        /// </summary>
        public static Point[] Around8Points(Point point, UnitBlueprint.MovementType movementType)
        {
            List<Point> points = new List<Point>();
            for (int i = 0; i < Pathfinder.DIRS.Length; i++)
            {
                Point p = Neighbour(point, i);
                if (UnitManager.instance.CanMoveOver(movementType, p))
                    points.Add(p);
            }
            return points.ToArray();
        }

        /// <summary>
        /// A random neighbour the movement can enter; null if none.
        /// </summary>
        public static Point Around8PointRandom(Point point, UnitBlueprint.MovementType movementType)
        {
            Point[] points = Around8Points(point, movementType);
            if (points.Length == 0)
                return null;
            return points[SimRandom.Range(0, points.Length)];
        }

        /// <summary>
        /// The enterable neighbour of toPoint nearest to fromPoint, taking one without enemies on
        /// it when there is one; null if no neighbour can be entered.
        /// </summary>
        public static Point Around8PointPreferNoBugs(Point toPoint, Point fromPoint, UnitBlueprint.MovementType movementType)
        {
            Point best = null;
            bool bestHasBugs = true;
            float bestDist = float.MaxValue;
            foreach (Point p in Around8Points(toPoint, movementType))
            {
                bool hasBugs = SimManager.instance.sim.horde.EnemyPresent(p);
                float dist = Point.Distance(p, fromPoint);
                if ((bestHasBugs && !hasBugs) || (hasBugs == bestHasBugs && dist < bestDist))
                {
                    best = p;
                    bestHasBugs = hasBugs;
                    bestDist = dist;
                }
            }
            return best;
        }

        /// <summary>
        /// The tile first, then its eight neighbours; rows off the map are left out.
        /// </summary>
        public static Point[] Around9Points(Point point)
        {
            List<Point> points = new List<Point>();
            points.Add(point);
            for (int i = 0; i < Pathfinder.DIRS.Length; i++)
            {
                Point p = Neighbour(point, i);
                if (p != null)
                    points.Add(p);
            }
            return points.ToArray();
        }

        /// <summary>
        /// The cost of walking over the tile: the building's handicap where one stands, else the
        /// biome's. Always more than 0.
        /// </summary>
        public static float MoveCost(Point point)
        {
            float cost = 1;
            Building building = BuildingManager.instance.GetBuilding(point);
            if (building != null)
            {
                cost = building.MoveHendicap();
            }
            else
            {
                Biome biome = instance.GetBiome(point);
                if (biome != null)
                    cost = biome.moveCost;
            }
            return cost > 0 ? cost : 1;
        }

        /// <summary>
        /// The tile's corner in the world: tile x is world x, tile y is world z.
        /// </summary>
        public static Vector3 PointToVec3(Point point)
        {
            return new Vector3(point.x, 0f, point.y);
        }

        /// <summary>
        /// The tile under a world position, x wrapped onto the map.
        /// </summary>
        public static Point Vec3ToPoint(Vector3 vec)
        {
            return new Point(WrapX(Mathf.FloorToInt(vec.x)), Mathf.FloorToInt(vec.z));
        }
    }
}
