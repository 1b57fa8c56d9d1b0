using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The ground view: the patch of map around the camera and the spawners that keep a view
    /// object for what the sim holds there. The masters are the parents of pooled effects.
    /// </summary>
    public class Ground : MonoBehaviour
    {
        public static Ground instance;

        public Patch patch;
        public BuildingSpawner buildingSpawner;
        public EnemySpawner enemySpawner;
        public Environs environs;
        public UnitSpawner unitSpawner;
        public GroundCamera groundCam;

        public Transform bulletMaster;
        public Transform muzzleFlashMaster;
        public Transform arrowMaster;
        public Transform explosionMaster;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// The patch follows the camera: once the screen centre has left its inner half, it is
        /// prepared again around the screen centre.
        /// </summary>
        void Update()
        {
            if (SimManager.instance.sim == null || SimManager.instance.SimIsRunning() || GameManager.instance.gameView != GameManager.GameView.ground)
            {
                return;
            }

            // The difference is not wrapped: a camera that went round the map's seam gets a new
            // patch at once, with the edge situation of its new side.
            Point center = groundCam.ScreenCenter();
            if (patch.center == null
                || Mathf.Abs(center.x - patch.center.x) > patch.size / 2
                || Mathf.Abs(center.y - patch.center.y) > patch.size / 2)
            {
                Prepare(center);
            }
        }

        /// <summary>
        /// Centres the patch on the point and brings the buildings, houses and enemies of the new
        /// patch in at once; objects that fell outside it go back to their pools.
        /// </summary>
        public void Prepare(Point center)
        {
            patch.SetCenter(center);
            buildingSpawner.Refresh();
            environs.Refresh();
            enemySpawner.Refresh();
        }
    }
}
