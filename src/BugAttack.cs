using System;
using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// A wave of bugs. Its flood holds the ground costs to its target, from the target out to
    /// the meeting point of the area it came from; every bug on the flood marches down the costs,
    /// and an area whose meeting point the flood covers stops breeding while the wave runs. Saved
    /// with the flood, so flood is never null.
    /// </summary>
    [Serializable]
    public class BugAttack
    {
        [Serializable]
        public class Flood
        {
            public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();
        }

        public Point point; // the wave's head: its bugs nearest the target
        public Point target;
        public float started; // simData.timePlayed at the launch
        public float bugs; // the bugs on the flood at the last step
        public Flood flood = new Flood();

        /// <summary>
        /// True while the satellite view shows a skull at point: as long as the wave has bugs.
        /// </summary>
        public bool ShoWskull()
        {
            return bugs > 0f && point != null;
        }
    }
}
