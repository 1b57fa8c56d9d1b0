/*
 * Describes a link from one storage building to another for a single material type. The target
 * reference is not serialized; toPoint is kept so it can be resolved after loading. The hash
 * combines building's point, toPoint and matType with multiplier 23, and SameConnections compares
 * only those hashes.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class Connection
    {
        [System.NonSerialized]
        public StorageBuilding building;
        [System.NonSerialized]
        public StorageBuilding to;
        //save as this, until resolving the references
        public Point toPoint;
        public Mats.Type matType;

        public override int GetHashCode()
        {
            return (building.point.GetHashCode() * 23 + toPoint.GetHashCode()) * 23 + (int) matType;
        }

        public Connection(StorageBuilding building, StorageBuilding to, Mats.Type mat)
        {
            if (to == null)
            {
                Debug.Log("no to building");
            }
            this.building = building;
            this.to = to;
            this.toPoint = to.point;
            this.matType = mat;
        }
        static public bool SameConnections(Connection a, Connection b)
        {
            return a.GetHashCode() == b.GetHashCode();
        }
    }
}
