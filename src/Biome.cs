using System;

namespace Brinetor
{
    /// <summary>
    /// What a kind of tile is like. Grid holds one per BiomeType and GetBiome hands out the shared
    /// one, so a Biome is never changed per tile: the tile's own state lives in Diffs.
    /// </summary>
    [Serializable]
    public class Biome
    {
        /// <summary>
        /// The values are the bytes of the map. The callers pass some as raw bytes:
        /// Surrounded4ByAny(.., 0) water, 7 hill, 9 city, 12 waste, and the water shore checks 1
        /// to 5; Surrounded4ByRasourceAny(.., 8) tree and 4 forest. 11 is unused.
        /// </summary>
        public enum BiomeType
        {
            water = 0,
            grass = 1,
            arid = 2,
            desert = 3,
            forest = 4,
            snow = 5,
            clay = 6,
            hill = 7,
            tree = 8,
            city = 9,
            none = 10,
            waste = 12,
        }

        public BiomeType type;

        // Multiplies the cost of a step onto the tile; more than 0
        public float moveCost = 1;

        // How high air units hover over the tile
        public float flyoverHeight;

        // What the tile yields when gathered, none if nothing
        public Mats.Type resource;

        // How many units a fresh tile yields before it is exhausted
        public int resourceSteps;
    }
}
