using System;
using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// A wave of bugs. Its flood is the ground reached from its point; an area whose meeting point
    /// the flood covers stops breeding bugs. Saved with the flood, so flood is never null.
    /// </summary>
    [Serializable]
    public class BugAttack
    {
        [Serializable]
        public class Flood
        {
            public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();
        }

        public Point point;
        public Flood flood = new Flood();

        /// <summary>
        /// True while the satellite view shows a skull at point.
        /// </summary>
        public bool ShoWskull()
        {
            throw new NotImplementedException();
        }
    }
}
