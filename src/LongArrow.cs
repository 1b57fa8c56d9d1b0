using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Pooled supply-route arrow from one building to another. LongArrows sets it each frame;
    /// Update lays it on the ground in ground view, ShowOrbital lays it over the planet. The box
    /// shows what goes along the route.
    /// </summary>
    public class LongArrow : MonoBehaviour, IPoolable
    {
        public static float lineWidth = 0.3f;
        public static float lineStretch = 2.0f;
        public static float orbitalStretch = 1.0f;

        public Transform line, quad;
        public MeshRenderer mr;
        public GameObject box;

        Point from, to;
        List<Mats.Type> types = new List<Mats.Type>();
        Building building;
        bool showBox;

        public ObjectPool objectPool { get; set; }

        /// <summary>
        /// Shows or hides the arrow.
        /// </summary>
        public bool active
        {
            get { return gameObject.activeSelf; }
            set
            {
                if (gameObject.activeSelf != value)
                {
                    gameObject.SetActive(value);
                }
            }
        }

        public void SetLine(Point from, Point to, List<Mats.Type> types, Building building, bool showBox)
        {
            this.from = from;
            this.to = to;
            this.types.Clear();
            this.types.AddRange(types);
            this.building = building;
            this.showBox = showBox;
        }

        void Update()
        {
            if (from == null || to == null) { return; }

            if (GameManager.instance.gameView == GameManager.GameView.ground)
            {
                Vector3 offset = Ground.instance.patch.EdgeSituationAddVector(from.x);
                Lay(Grid.PointToVec3(from) + Utils.halfVec + offset, Grid.PointToVec3(to) + Utils.halfVec + offset, Vector3.up, lineWidth, lineStretch);
            }
        }

        /// <summary>
        /// Hidden while either end is on the far side of the planet; otherwise laid between the
        /// ends pushed out along the camera rays to 100 units, as the rally lines are.
        /// </summary>
        public void ShowOrbital()
        {
            if (from == null || to == null) { return; }

            OrbitalCamera oc = Orbital.instance.orbitalCamera;
            if (oc.IsOnDarkSide(oc.PointToSurfaceVec(from, 0)) || oc.IsOnDarkSide(oc.PointToSurfaceVec(to, 0)))
            {
                active = false;
                return;
            }

            Lay(Project(from), Project(to), -oc.orbitCamera.transform.forward, 1.0f, orbitalStretch);
        }

        Vector3 Project(Point point)
        {
            OrbitalCamera oc = Orbital.instance.orbitalCamera;
            Vector3 pos = oc.PointToSurfaceVec(point, 0) - oc.orbitCamera.transform.position;
            pos.Normalize();
            return oc.orbitCamera.transform.position + pos * 100.0f;
        }

        void Lay(Vector3 fromPos, Vector3 toPos, Vector3 up, float width, float stretch)
        {
            Vector3 between = fromPos + (toPos - fromPos) * 0.5f;
            line.position = between;
            line.LookAt(toPos, up);

            float distance = Vector3.Distance(fromPos, toPos);
            quad.localScale = new Vector3(width, distance, 1.0f);
            MaterialPropertyBlock props = new MaterialPropertyBlock();
            mr.GetPropertyBlock(props);
            props.SetFloat(Orbital.rallyLineStretch, distance * stretch);
            mr.SetPropertyBlock(props);

            if (box.activeSelf != showBox)
            {
                box.SetActive(showBox);
            }
        }

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
            from = null;
            to = null;
            building = null;
            types.Clear();
        }
    }
}
