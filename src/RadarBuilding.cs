using System;

namespace Brinetor
{
    /// <summary>
    /// Its workers work while progress is above 0.
    /// </summary>
    [Serializable]
    public class RadarBuilding : Building
    {
        public float progress;

        public RadarBuilding(Point point, Building.Type type) : base(point, type)
        {
        }
    }
}
