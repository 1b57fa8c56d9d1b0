/*
 * Integer map coordinate that the pathfinders use both as a value and as a dictionary key, with
 * arithmetic and distance helpers for a map that wraps in x. Addition and subtraction wrap x by
 * one map width and clamp y to the range 0 through mapHeight; the other operators do neither. ==,
 * Equals and GetHashCode all compare x and y, so equal coordinates find the same dictionary entry.
 * Static helpers measure distance, test adjacency, pick random offsets and find passable tiles
 * nearby.
 */
using UnityEngine;
using System;

namespace Brinetor
{
    [Serializable]
    public class Point
    {
        /// <summary>
        /// Coordinates are mutable. Changing a point that is already a dictionary key or a set
        /// member breaks its lookup, because the hash follows x and y.
        /// </summary>
        public int x { get; set; }
        public int y { get; set; }

        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        public Point()
        {
            this.x = 0;
            this.y = 0;
        }

        /// <summary>
        /// x wraps around the map, y is clamped. With mapWidth 200, (199,5) + (2,0) gives (1,5).
        /// Only one lap is corrected.
        /// </summary>
        public static Point operator +(Point left, Point right)
        {
            // X train
            int tempX = left.x + right.x;
            if (tempX >= Grid.mapWidth) { tempX = tempX - Grid.mapWidth; }
            if (tempX < 0) {  tempX = tempX + Grid.mapWidth; }

            // Y train
            int tempY = left.y + right.y;
            if (tempY < 0) { tempY = 0; }
            if (tempY > Grid.mapHeight) { tempY = Grid.mapHeight; }

            return new Point(tempX, tempY);
        }

        /// <summary>
        /// Same wrap and clamp as addition. With width 200, (1,5) - (2,0) gives (199,5), and (3,0)
        /// - (0,1) gives (3,0).
        /// </summary>
        public static Point operator -(Point left, Point right)
        {
            // X train
            int tempX = left.x - right.x;
            if (tempX >= Grid.mapWidth) { tempX = tempX - Grid.mapWidth; }
            if (tempX < 0) { tempX = tempX + Grid.mapWidth; }

            // Y train
            int tempY = left.y - right.y;
            if (tempY < 0) { tempY = 0; }
            if (tempY > Grid.mapHeight) { tempY = Grid.mapHeight; }

            return new Point(tempX, tempY);
        }

        /// <summary>
        /// Negation, * and / apply no wrap or clamp, and / throws on a zero component of right.
        /// </summary>
        public static Point operator -(Point point)
        {
            return new Point(-point.x, -point.y);
        }

        public static Point operator *(Point left, Point right)
        {
            return new Point(left.x * right.x, left.y * right.y);
        }
        public static Point operator /(Point left, Point right)
        {
            return new Point(left.x / right.x, left.y / right.y);
        }

        /// <summary>
        /// Null-aware: two nulls are equal and a single null is not. The object casts keep the null
        /// tests from calling this operator again.
        /// </summary>
        public static bool operator ==(Point left, Point right)
        {
            if (((object)left == null) || ((object)right == null))
            {
                return (object)left == null && (object)right == null;
            }

            return left.x == right.x && left.y == right.y;
        }

        public static bool operator !=(Point left, Point right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // Requires exactly the same runtime type, so an instance of a subclass never equals a
            // plain Point.
            if (obj == null || this.GetType() != obj.GetType()) { return false; }

            Point p = (Point)obj;
            return (x == p.x) && (y == p.y);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;

                hash = hash * 23 + x.GetHashCode();
                hash = hash * 23 + y.GetHashCode();

                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format("Point({0}, {1})", x, y);
        }

        public void CopyFrom(Point p2)
        {
            this.x = p2.x;
            this.y = p2.y;
        }

        /// <summary>
        /// Returns the x gap plus the y gap, taking the shorter way around in x. With width 200, x
        /// values 5 and 195 give 10 in x.
        /// </summary>
        public static int SquareDist(Point a, Point b)
        {
            int x = Mathf.Abs(a.x - b.x);
            if (x > (Grid.mapWidth / 2)) { x = -x + Grid.mapWidth; }
            int y = Mathf.Abs(a.y - b.y);
            return x + y;
        }

        /// <summary>
        /// Also true for the same point. x does not wrap here, so x 0 and x 199 are not next to
        /// each other.
        /// </summary>
        public static bool NextTo(Point a, Point b)
        {
            if (Mathf.Abs(a.x - b.x) < 2 && Mathf.Abs(a.y - b.y) < 2) { return true; }
            return false;
        }

        /// <summary>
        /// Euclidean distance with x wrapped as in SquareDist. With width 200, (5,0) to (195,3)
        /// gives √(100 + 9) ≈ 10.44.
        /// </summary>
        public static float Distance(Point a, Point b)
        {
            float x = Mathf.Abs(a.x - b.x);
            if (x > (Grid.mapWidth / 2)) { x = -x + Grid.mapWidth; }
            float y = Mathf.Abs(a.y - b.y);
            return MathF.Sqrt(x * x + y * y);
        }

        public static float DistanceFromZero(Point a)
        {
            float x = Mathf.Abs(a.x);
            float y = Mathf.Abs(a.y);
            return MathF.Sqrt(x * x + y * y);
        }

        public static bool Diagonal(Point a, Point b)
        {
            if (a.x == b.x) { return false; }
            if (a.y == b.y) { return false; }
            return true;
        }

        /// <summary>
        /// Rejection sampling: x and y are drawn from -range to range until the point lies within
        /// range of the origin, so the result falls inside a disc.
        /// </summary>
        public static Point RandomPoint(int range)
        {
            Point instance = new Point();

            do
            {
                instance.x = SimRandom.Range(-range, range);
                instance.y = SimRandom.Range(-range, range);
            }
            while (DistanceFromZero(instance) > range);

            return instance;
        }

        /// <summary>
        /// Integer division truncates and x does not wrap, so (0,0) and (199,0) give (99,0).
        /// </summary>
        public static Point MiddlePoint(Point a, Point b)
        {
            return new Point((a.x + b.x) / 2, (a.y + b.y) / 2);
        }

        /// <summary>
        /// Returns the passable one of the eight wrapped neighbours of around that is closest to
        /// from. Ties keep the earlier DIRS entry, and null comes back when no neighbour is
        /// passable.
        /// </summary>
        public static Point NearestAccesible(Point around, Point from, UnitBlueprint.MovementType movementType)
        {
            Point nearest = null;
            float nearestDist = 1000000;

            for (int i = 0; i < Pathfinder.DIRS.Length; i++)
            {
                Point checkPoint = around + Pathfinder.DIRS[i];
                if (UnitManager.instance.CanMoveOver(movementType, checkPoint))
                {
                    float dist = Point.Distance(checkPoint, from);
                    if (dist < nearestDist)
                    {
                        nearestDist = dist; nearest = checkPoint;
                    }
                }
            }

            return nearest;
        }

        /// <summary>
        /// Returns the same instance when it is passable, otherwise whatever Grid.Around8PointFirst
        /// gives.
        /// </summary>
        public static Point OnBoardPoint(Point point, UnitBlueprint.MovementType unitMovement)
        {
            if (UnitManager.instance.CanMoveOver(unitMovement, point)) { return point; } // FIND next accesible
            else { return Grid.Around8PointFirst(point, unitMovement); }
        }
    }
}
