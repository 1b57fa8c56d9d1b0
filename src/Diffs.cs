namespace Brinetor
{
    /// <summary>
    /// Changes tiles. The sim writes while areas are populated and paths are searched on other
    /// threads, so simData.diffs is only touched under the lock.
    /// </summary>
    public class Diffs
    {
        static readonly object diffLock = new object();

        /// <summary>
        /// The tile becomes a fresh tile of type, with the full resource of that biome.
        /// </summary>
        public static void Diff(Point point, Biome.BiomeType type)
        {
            Diff(point, type, Grid.instance.biomes[(int)type].resourceSteps);
        }

        /// <summary>
        /// The tile becomes type with step resource units left.
        /// </summary>
        public static void Diff(Point point, Biome.BiomeType type, int step)
        {
            lock (diffLock)
            {
                SimManager.instance.sim.simData.diffs[new Point(point.x, point.y)] = new Brinetor.Diff(type, step);
            }
        }

        /// <summary>
        /// The change recorded for point, or null while the tile is as the map has it.
        /// </summary>
        public static Diff GetDiff(Point point)
        {
            if (SimManager.instance == null || SimManager.instance.sim == null || SimManager.instance.sim.simData == null)
                return null;

            lock (diffLock)
            {
                Brinetor.Diff diff;
                SimManager.instance.sim.simData.diffs.TryGetValue(point, out diff);
                return diff;
            }
        }
    }
}
