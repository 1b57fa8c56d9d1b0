/*
 * Counts down three seconds of sim time and then queues the unit for removal through the sim's
 * unitsToKill list before completing. The timer is serialized, so a countdown resumes after
 * loading.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionDie : Action
    {
        public float dieTime;

        public ActionDie(Unit unit)
        {
            this.type = Action.Type.die;
            this.unit = unit;
            this.dieTime = 3f;
        }

        public override void Advance(float stepTime)
        {
            dieTime -= stepTime;
            // A strict comparison. With steps of 0.5, the sixth step reaches exactly 0 and the
            // seventh step fires.
            if (dieTime < 0f)
            {
                SimManager.instance.sim.unitsToKill.Add(unit);
                Complete();
            }            
        }

        public override string InfoText()
        {
            return Localize.Translate("dead");
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }
    }
}
