using System;

namespace Brinetor
{
    /// <summary>
    /// A tile changed by the game (a tree cut, a resource partly gathered), kept in
    /// simData.diffs by point. It overrides the map when Grid reads the tile.
    /// </summary>
    [Serializable]
    public class Diff
    {
        public Biome.BiomeType type;
        // Resource units left on the tile
        public int step;

        public Diff(Biome.BiomeType type, int step)
        {
            this.type = type;
            this.step = step;
        }
    }
}
