using System;

namespace Brinetor
{
    /// <summary>
    /// Scans while staffed. progress is the scan work left, in seconds of one worker's work: a
    /// new radar has a whole scan (the blueprint productionTime) to make, each worker at work
    /// takes it down, and its workers work while it is above 0.
    /// </summary>
    [Serializable]
    public class RadarBuilding : Building
    {
        public float progress;

        public RadarBuilding(Point point, Building.Type type) : base(point, type)
        {
            progress = GetBlueprint().productionTime;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (status != Building.Status.open || progress <= 0f)
            {
                return;
            }
            progress -= stepTime * WorkersAtWork();
            if (progress < 0f)
            {
                progress = 0f;
            }
        }
    }
}
