using System;

namespace Brinetor
{
    /// <summary>
    /// One tentacle of a hive, kept in simData.hive by its point. Its health is the hive value the
    /// fights read on that tile.
    /// </summary>
    [Serializable]
    public class Tentacle
    {
        public Point nest; // the nest point it belongs to
        public float health;
    }
}
