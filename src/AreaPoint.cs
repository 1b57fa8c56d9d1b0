/*
 * Holds the integer coordinates of an area block and does arithmetic on them. Adding and
 * subtracting wrap x around the row of areas, so the map joins east to west, while y is clamped to
 * the first and last rows. Equality, == and the hash code all compare by coordinates, so instances
 * work as dictionary keys; unary minus, multiply and divide are plain component-wise operations
 * with no wrapping or clamping.
 */
using System;

namespace Brinetor
{

    [System.Serializable]
    public class AreaPoint
    {
        /// <summary>
        /// Set once from the grid size when the class initialises; operators + and - wrap x and
        /// clamp y against these counts.
        /// </summary>
        public static int areasInRow = Grid.mapWidth / Area.areaSize;
        public static int areasInColumn = Grid.mapHeight / Area.areaSize;

        public int x
        {
            get;
            set;
        }
        public int y
        {
            get;
            set;
        }
        public AreaPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        public AreaPoint()
        {
            this.x = 0;
            this.y = 0;
        }

        public static AreaPoint operator +(AreaPoint left, AreaPoint right)
        {

            int newx = left.x + right.x;
            // The wrap is applied once, so it covers results up to one row width out of range:
            // with 64 areas in a row, 63 + 2 gives 65, which becomes 1.
            if (newx >= areasInRow)
            {
                newx = newx - areasInRow;
            }
            if (newx < 0)
            {
                newx = newx + areasInRow;
            }
            int newy = left.y + right.y;
            // y is clamped instead of wrapped: row 0 minus 1 stays 0, and anything past the last
            // row becomes areasInColumn - 1.
            if (newy < 0)
            {
                newy = 0;
            }
            if (newy >= areasInColumn)
            {
                newy = areasInColumn - 1;
            }
            return new AreaPoint(newx, newy);
        }

        public static AreaPoint operator -(AreaPoint left, AreaPoint right)
        {
            int newx = left.x - right.x;
            // Same single wrap as +: with 64 areas in a row, 0 - 1 gives -1, which becomes 63.
            if (newx >= areasInRow)
            {
                newx = newx - areasInRow;
            }
            if (newx < 0)
            {
                newx = newx + areasInRow;
            }
            int newy = left.y - right.y;
            if (newy < 0)
            {
                newy = 0;
            }
            if (newy >= areasInColumn)
            {
                newy = areasInColumn - 1;
            }
            return new AreaPoint(newx, newy);
        }

        public static AreaPoint operator -(AreaPoint point)
        {
            // No wrapping here, so the result can hold negative coordinates.
            return new AreaPoint(-point.x, -point.y);
        }

        public static AreaPoint operator *(AreaPoint left, AreaPoint right)
        {
            return new AreaPoint(left.x * right.x, left.y * right.y);
        }

        public static AreaPoint operator /(AreaPoint left, AreaPoint right)
        {
            // Integer division truncates towards zero and throws DivideByZeroException when a
            // component of right is zero.
            return new AreaPoint(left.x / right.x, left.y / right.y);
        }

        public static bool operator ==(AreaPoint left, AreaPoint right)
        {
            // Null-safe: two nulls are equal, and a null is never equal to a non-null point.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return ReferenceEquals(left, null) && ReferenceEquals(right, null);
            return left.x == right.x && left.y == right.y;
        }

        public static bool operator !=(AreaPoint left, AreaPoint right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // Requires exactly the same runtime type, so an instance of a derived type never
            // equals a plain AreaPoint.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            AreaPoint p = (AreaPoint)obj;
            return (x == p.x) && (y == p.y);
        }

        public override int GetHashCode()
        {
            // Combines x and y with the 17/23 multiply-add pattern, matching Equals: equal
            // coordinates give equal hashes.
            var hash = 17;
            hash = hash * 23 + x.GetHashCode();
            hash = hash * 23 + y.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return string.Format("Area point({0}, {1})", x, y);
        }

        /// <summary>
        /// Overwrites the coordinates in place, which also changes the hash code of this instance.
        /// </summary>
        public void CopyFrom(AreaPoint p2)
        {
            x = p2.x;
            y = p2.y;
        }
    }
}
