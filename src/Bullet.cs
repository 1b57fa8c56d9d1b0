/*
 * FireShell sets the endpoints and duration, then Update moves the shell by SimManager time each
 * frame; a shell taken from the pool stays idle until FireShell is called.
 */
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// A pooled tank shell that flies straight to the target, leaves an explosion there and returns
    /// to its pool.
    /// </summary>
    public class Bullet : MonoBehaviour, IPoolable
    {
        // Tiles per sim second.
        public float speed = 20f;

        public ObjectPool objectPool { get; set; }

        Vector3 from;
        Vector3 to;
        // The tile aimed at.
        Point target;
        float flightTime;
        float flown;
        bool flying;

        public void OnRequest()
        {
            flown = 0f;
            flying = false;
        }

        public void OnReturn()
        {
            flying = false;
            target = null;
        }

        public void FireShell(Vector3 from, Vector3 to, Point target)
        {
            this.from = from;
            this.to = to;
            this.target = target;
            // Flight time is distance over speed, floored at 0.02 so a zero-length shot still
            // lands: 10 units at speed 20 take 0.5.
            flightTime = Mathf.Max(Vector3.Distance(from, to) / speed, 0.02f);
            flown = 0f;
            flying = true;
            transform.position = from;
            transform.LookAt(to);
        }

        void Update()
        {
            if (!flying)
                return;

            flown += SimManager.DeltaTime;
            // Clamped so an overshooting frame lands exactly on to.
            float t = Mathf.Clamp01(flown / flightTime);
            transform.position = Vector3.Lerp(from, to, t);

            if (t >= 1f)
            {
                flying = false;
                // The explosion goes at the aimed end point, whatever the frame overshoot.
                SFXManager.instance.explosions.Request(Ground.instance.explosionMaster, to);
                objectPool.Return(gameObject);
            }
        }
    }
}
