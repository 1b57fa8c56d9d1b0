using UnityEngine;

namespace Brinetor
{
    public class MatArrow : MonoBehaviour, IPoolable
    {
        public MeshFilter meshFilter;
        public Connection connection;
        public Mats.Type matType;
        public GameObject delete;
        public bool isOverlay;

        public ObjectPool objectPool { get; set; }

        /// <summary>
        /// The delete mark's button: the route is taken off its storage and the overlay redrawn.
        /// </summary>
        public void Delete()
        {
            connection.building.connections.Remove(connection);
            // The target is resolved by the sim's refresh (not yet after a load).
            if (connection.to != null)
            {
                connection.to.inConnections.Remove(connection);
            }
            Overlays.instance.RefreshRoutesOverlay();
        }

        public void OnRequest()
        {

        }

        /// <summary>
        /// Hides the delete object so a reused arrow never starts with it shown.
        /// </summary>
        public void OnReturn()
        {
            delete.SetActive(false);
        }
    }
}
