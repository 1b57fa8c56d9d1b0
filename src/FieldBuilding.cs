using System;

namespace Brinetor
{
    /// <summary>
    /// A field of a farm. Its growth starts at -wateringTime, watering brings it to 0, it then
    /// grows by itself to growTime, and a harvest sets it back to -wateringTime.
    /// </summary>
    [Serializable]
    public class FieldBuilding : Building
    {
        /// <summary>
        /// Seconds from watered to ripe.
        /// </summary>
        public static float growTime = 60f;
        public float growth;
        /// <summary>
        /// ID of the farmer working this field, -1 when free.
        /// </summary>
        public int farmerID;

        public FieldBuilding(Point point, Building.Type type) : base(point, type)
        {
            growth = -ActionWaterField.wateringTime;
            farmerID = -1;
        }

        /// <summary>
        /// Grows only once watered (growth 0 or more), up to growTime.
        /// </summary>
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (status != Building.Status.open)
            {
                return;
            }
            if (growth >= 0f && growth < growTime)
            {
                growth += stepTime;
                if (growth > growTime)
                {
                    growth = growTime;
                }
            }
        }
    }
}
