/*
 * Mirrors the sim's bug tiles, hive tentacles and giants with pooled scene objects, but only those
 * inside the ground patch. Update runs Refresh only between sim steps. Refresh first drains the
 * queues the sim filled, then returns objects whose tile left the patch or whose giant died, then
 * requests objects for listed points that lack one. Last, it places every kept object at its tile
 * with the patch's edge offset. Bug tiles and tentacles are keyed by Point and giants by ID, so
 * each key holds at most one object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Keeps an EnemyObject for each bug tile and each tentacle, and a GiantObject for each
    /// living giant in the patch. The sim queues the tiles it cleared in toRemove and the
    /// tentacles in toRemoveHive; the rest is caught up between sim steps.
    /// </summary>
    public class EnemySpawner : MonoBehaviour
    {
        public Transform master;
        public ObjectPool enemyPool;
        public ObjectPool giantPool;
        public ObjectPool tentaclePool;

        /// <summary>
        /// Drained at the start of Refresh, so a point queued here that is still in safeListEnemies
        /// gets a fresh object later in the same call.
        /// </summary>
        public List<Point> toRemove = new List<Point>();
        public List<Point> toRemoveHive = new List<Point>();

        Dictionary<Point, EnemyObject> enemies = new Dictionary<Point, EnemyObject>();
        Dictionary<int, GiantObject> giants = new Dictionary<int, GiantObject>();
        Dictionary<Point, EnemyObject> tentacles = new Dictionary<Point, EnemyObject>();
        /// <summary>
        /// Scratch lists reused across calls. Keys go here first because a Dictionary cannot be
        /// changed while its keys are being enumerated.
        /// </summary>
        List<Point> pointsToRemove = new List<Point>();
        List<int> giantsToRemove = new List<int>();

        void Update()
        {
            // Skipping while a sim step runs means the sim lists read below are only seen between
            // steps.
            if (SimManager.instance.sim == null || SimManager.instance.SimIsRunning())
            {
                return;
            }
            Refresh();
        }

        public GiantObject GetGiantObject(int id)
        {
            // TryGetValue leaves giantObject null when the id has no object, for example a dead
            // giant or one outside the patch.
            giants.TryGetValue(id, out GiantObject giantObject);
            return giantObject;
        }

        /// <summary>
        /// Takes back the objects of cleared tiles, dead giants and whatever left the patch, and
        /// spawns the ones missing in the patch.
        /// </summary>
        public void Refresh()
        {
            Sim sim = SimManager.instance.sim;
            Patch patch = Ground.instance.patch;

            foreach (Point point in toRemove)
            {
                RemoveEnemy(point);
            }
            toRemove.Clear();
            foreach (Point point in toRemoveHive)
            {
                Remove(tentacles, tentaclePool, point);
            }
            toRemoveHive.Clear();

            pointsToRemove.Clear();
            foreach (Point point in enemies.Keys)
            {
                if (patch.OutOfBounds(point))
                {
                    pointsToRemove.Add(point);
                }
            }
            foreach (Point point in pointsToRemove)
            {
                RemoveEnemy(point);
            }
            pointsToRemove.Clear();
            foreach (Point point in tentacles.Keys)
            {
                if (patch.OutOfBounds(point))
                {
                    pointsToRemove.Add(point);
                }
            }
            foreach (Point point in pointsToRemove)
            {
                Remove(tentacles, tentaclePool, point);
            }

            foreach (Point point in sim.safeListEnemies)
            {
                // The ContainsKey test keeps one object per tile even when the list repeats a
                // point or the tile was spawned in an earlier call.
                if (!enemies.ContainsKey(point) && !patch.OutOfBounds(point))
                {
                    enemies.Add(point, enemyPool.Request(master).GetComponent<EnemyObject>());
                }
            }
            foreach (KeyValuePair<Point, EnemyObject> kvp in enemies)
            {
                // Every object is moved on each call, not only new ones, because the edge offset
                // comes from the current patch and its center can change.
                kvp.Value.transform.position = Grid.PointToVec3(kvp.Key) + Utils.halfVec + patch.EdgeSituationAddVector(kvp.Key.x);
            }

            foreach (Point point in sim.safeListHive)
            {
                if (!tentacles.ContainsKey(point) && !patch.OutOfBounds(point))
                {
                    tentacles.Add(point, tentaclePool.Request(master).GetComponent<EnemyObject>());
                }
            }
            foreach (KeyValuePair<Point, EnemyObject> kvp in tentacles)
            {
                kvp.Value.transform.position = Grid.PointToVec3(kvp.Key) + Utils.halfVec + patch.EdgeSituationAddVector(kvp.Key.x);
            }

            giantsToRemove.Clear();
            foreach (KeyValuePair<int, GiantObject> kvp in giants)
            {
                Giant giant = kvp.Value.giant;
                // A giant's object goes back when the giant is no longer in simData, has health 0
                // or below, or stands outside the patch. Ids are collected first, since the
                // dictionary is being enumerated.
                if (!sim.simData.giants.Contains(giant) || giant.Health() <= 0f || patch.OutOfBounds(giant.point))
                {
                    giantsToRemove.Add(kvp.Key);
                }
            }
            foreach (int id in giantsToRemove)
            {
                giantPool.Return(giants[id].gameObject);
                giants.Remove(id);
            }

            foreach (Giant giant in sim.simData.giants)
            {
                // Dead giants get no object, which matches the removal test above, so no giant is
                // spawned and returned in the same pass.
                if (giant.Health() > 0f && !giants.ContainsKey(giant.ID) && !patch.OutOfBounds(giant.point))
                {
                    GiantObject giantObject = giantPool.Request(master).GetComponent<GiantObject>();
                    giantObject.giant = giant;
                    giants.Add(giant.ID, giantObject);
                }
            }

            // Giants walk from tile to tile, and their objects with them.
            foreach (GiantObject giantObject in giants.Values)
            {
                Point point = giantObject.giant.point;
                giantObject.transform.position = Grid.PointToVec3(point) + Utils.halfVec + patch.EdgeSituationAddVector(point.x);
            }
        }

        void RemoveEnemy(Point point)
        {
            Remove(enemies, enemyPool, point);
        }

        /// <summary>
        /// Used for both bug tiles and tentacles. A point with no object does nothing, so a point
        /// queued twice or never spawned is simply skipped.
        /// </summary>
        static void Remove(Dictionary<Point, EnemyObject> objects, ObjectPool pool, Point point)
        {
            if (objects.TryGetValue(point, out EnemyObject enemyObject))
            {
                pool.Return(enemyObject.gameObject);
                objects.Remove(point);
            }
        }
    }
}
