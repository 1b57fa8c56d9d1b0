using System;

namespace Brinetor
{
    /// <summary>
    /// The materials held by a storage building, a factory, a unit or a vehicle, one count per
    /// material kind. Each kind has a limit and an enabled switch; capacity caps the total.
    /// </summary>
    [Serializable]
    public class MatContainer
    {
        public enum MatAmountParam
        {
            /// <summary>What is held.</summary>
            stored,
            /// <summary>What others may take: everything held (nothing is reserved).</summary>
            available,
            /// <summary>Room left for this kind: 0 when disabled, otherwise at most limit minus
            /// stored and at most the free capacity.</summary>
            freeStorage,
            /// <summary>The most of this kind the container wants to hold.</summary>
            limit,
        }

        public int capacity;
        public bool[] enabled;
        ushort[] mats;
        int[] limits;

        /// <summary>
        /// Every kind starts enabled, with its limit at the capacity.
        /// </summary>
        public MatContainer(int capacity)
        {
            this.capacity = capacity;
            int n = MatManager.NumOfMatTypes();
            mats = new ushort[n];
            limits = new int[n];
            enabled = new bool[n];
            for (int i = 0; i < n; i++)
            {
                limits[i] = capacity;
                enabled[i] = true;
            }
        }

        public int NumOfMats(Mats.Type type, MatAmountParam param)
        {
            return NumOfMats((int)type, param);
        }

        public int NumOfMats(int i, MatAmountParam param)
        {
            switch (param)
            {
                case MatAmountParam.stored:
                case MatAmountParam.available:
                    return mats[i];
                case MatAmountParam.limit:
                    return limits[i];
                case MatAmountParam.freeStorage:
                    if (!enabled[i])
                    {
                        return 0;
                    }
                    int free = limits[i] - mats[i];
                    int total = TotalFreeCapacity();
                    if (free > total)
                    {
                        free = total;
                    }
                    return free < 0 ? 0 : free;
            }
            return 0;
        }

        /// <summary>
        /// Adds without checking room; callers check freeStorage first where it matters. A count
        /// never goes past the ushort range.
        /// </summary>
        public void AddMats(Mats.Type type, int amount)
        {
            if (amount <= 0)
            {
                return;
            }
            int i = (int)type;
            mats[i] = (ushort)Math.Min(mats[i] + amount, ushort.MaxValue);
        }

        /// <summary>
        /// Returns how many were removed: the amount, or everything held if that is less. Passing
        /// the capacity removes all of the kind.
        /// </summary>
        public int RemoveMats(Mats.Type type, int amount)
        {
            if (amount <= 0)
            {
                return 0;
            }
            int i = (int)type;
            int removed = Math.Min(amount, mats[i]);
            mats[i] = (ushort)(mats[i] - removed);
            return removed;
        }

        /// <summary>
        /// Moves up to amount, bounded by what from has available and what to has room for.
        /// Returns the amount moved.
        /// </summary>
        public static int TransferMats(MatContainer from, MatContainer to, Mats.Type type, int amount)
        {
            int moved = Math.Min(amount, from.NumOfMats(type, MatAmountParam.available));
            moved = Math.Min(moved, to.NumOfMats(type, MatAmountParam.freeStorage));
            if (moved <= 0)
            {
                return 0;
            }
            from.RemoveMats(type, moved);
            to.AddMats(type, moved);
            return moved;
        }

        public int TotalNumOfMats()
        {
            return Unit.IntArrayTotal(mats);
        }

        public int TotalFreeCapacity()
        {
            int free = capacity - TotalNumOfMats();
            return free < 0 ? 0 : free;
        }

        public bool FullCapacity()
        {
            return TotalFreeCapacity() == 0;
        }

        public int GetLimit(Mats.Type type)
        {
            return limits[(int)type];
        }

        public int GetLimit(int i)
        {
            return limits[i];
        }

        /// <summary>
        /// Sets the limit as given, without bounding it by the capacity.
        /// </summary>
        public void ForceLimit(int i, int limit)
        {
            limits[i] = limit < 0 ? 0 : limit;
        }

        /// <summary>
        /// Every limit to the current capacity (after the capacity changed, e.g. a backpack).
        /// </summary>
        public void MaxAllLimits()
        {
            for (int i = 0; i < limits.Length; i++)
            {
                limits[i] = capacity;
            }
        }

        /// <summary>
        /// The first kind held, from 1 up; -1 when empty.
        /// </summary>
        public int IndexOfFirstMatInStorage()
        {
            for (int i = 1; i < mats.Length; i++)
            {
                if (mats[i] > 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// True when this holds a kind the building's site still lacks (delivered below needed).
        /// </summary>
        public bool ContainsMatForConstruction(Building building)
        {
            if (building == null || building.constructionSite == null)
            {
                return false;
            }
            int[] needed = building.GetBlueprint().ConstructionMaterials(building.point);
            int[] delivered = building.constructionSite.delivered;
            for (int i = 1; i < mats.Length && i < needed.Length; i++)
            {
                if (mats[i] > 0 && delivered[i] < needed[i])
                {
                    return true;
                }
            }
            return false;
        }

        public void DestroyAllMats()
        {
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i] = 0;
            }
        }

        public void DestroyMatsOfType(Mats.Type type)
        {
            mats[(int)type] = 0;
        }

        /// <summary>
        /// A save made with fewer material kinds gets the new kinds appended: empty, enabled, with
        /// the limit at the capacity.
        /// </summary>
        public void AfterLoad()
        {
            int n = MatManager.NumOfMatTypes();
            if (mats == null)
            {
                mats = new ushort[n];
            }
            int old = limits == null ? 0 : limits.Length;
            if (mats.Length < n)
            {
                Array.Resize(ref mats, n);
            }
            if (old < n)
            {
                Array.Resize(ref limits, n);
                for (int i = old; i < n; i++)
                {
                    limits[i] = capacity;
                }
            }
            int oldEnabled = enabled == null ? 0 : enabled.Length;
            if (oldEnabled < n)
            {
                Array.Resize(ref enabled, n);
                for (int i = oldEnabled; i < n; i++)
                {
                    enabled[i] = true;
                }
            }
        }
    }
}
