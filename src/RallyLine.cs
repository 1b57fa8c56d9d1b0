/*
 * Draws one pooled rally line from a building tile to its rally point. SetLine activates the
 * object and stores the endpoints. Update then redraws the line every frame in ground view, while
 * orbital placement happens only when ShowOrbital is called. Returning the line to the pool nulls
 * both endpoints, which stops Update from drawing until SetLine is called again.
 */
using UnityEngine;

namespace Brinetor
{
    public class RallyLine : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// These static values are shared by every line: the ground width, and the texture stretch
        /// per unit of length on the ground and in orbit.
        /// </summary>
        public static float lineWidth = 0.3f;
        public static float lineStretch = 2.0f;
        public static float lineSpeed = 2.0f;
        public static float orbitalStretch = 1.0f;

        Point from, to;
        public Transform line, quad;
        public MeshRenderer mr;
        public bool neverHide;

        public ObjectPool objectPool { get; set; }

        void Start()
        {
            
        }

        public void SetLine(Point from, Point to, bool neverHide)
        {
            gameObject.SetActive(true);

            this.from = from;
            this.to = to;
            this.neverHide = neverHide;
        }

        void Update()
        {
            if (from == null || to == null) { return; }

            if (GameManager.instance.gameView == GameManager.GameView.ground)
            {
                ShowGround();
            }
        }

        /// <summary>
        /// Places the point 100 units from the orbit camera, along the ray toward the tile's
        /// surface position, so both ends of an orbital line sit at the same distance from the
        /// camera.
        /// </summary>
        Vector3 Project(Point point)
        {
            Vector3 pos = Orbital.instance.orbitalCamera.PointToSurfaceVec(point, 0) - Orbital.instance.orbitalCamera.orbitCamera.transform.position;
            pos.Normalize();
            return Orbital.instance.orbitalCamera.orbitCamera.transform.position + pos * 100.0f;
        }

        void ShowGround()
        {
            if (RallyPoint.instance.rallyMode == RallyPoint.RallyMode.off) { return; }

            //LookAt
            Vector3 toPos = Grid.PointToVec3(to) + Utils.halfVec;
            Vector3 fromPos = Grid.PointToVec3(from) + Utils.halfVec;
            Vector3 between = fromPos + (toPos - fromPos) * 0.5f;
            line.position = between;
            line.LookAt(toPos, Vector3.up);

            float distance = Vector3.Distance(fromPos, toPos);
            quad.localScale = new Vector3(lineWidth, distance, 1.0f);
            // A property block sets the stretch on this renderer only; for example, a 5-unit line
            // with lineStretch 2 gets a stretch of 10.
            MaterialPropertyBlock props = new MaterialPropertyBlock();
            mr.GetPropertyBlock(props);
            props.SetFloat(Orbital.rallyLineStretch, distance * lineStretch);
            mr.SetPropertyBlock(props);

            quad.gameObject.SetActive(true);
        }

        public void ShowOrbital()
        {
            if (RallyPoint.instance.rallyMode == RallyPoint.RallyMode.off) { return; }

            OrbitalCamera oc = Orbital.instance.orbitalCamera;
            // Launch pad lines, which have neverHide set, skip this check; any other line is
            // hidden as soon as either end is on the dark side.
            if (!neverHide)
            {
                //normal check
                Vector3 posNormalFrom = oc.PointToSurfaceVec(from, 0);
                if (oc.IsOnDarkSide(posNormalFrom))
                {
                    gameObject.SetActive(false);
                    return;
                }

                Vector3 posNormalTo = oc.PointToSurfaceVec(to, 0);
                if (oc.IsOnDarkSide(posNormalTo))
                {
                    gameObject.SetActive(false);
                    return;
                }
            }

            Vector3 posFrom = Project(from);
            Vector3 posTo = Project(to);
            Vector3 between = posFrom + (posTo - posFrom) * 0.5f;

            gameObject.SetActive(true);
            line.position = between;
            // The up vector points back toward the camera, opposite its forward direction.
            line.LookAt(posTo, -oc.orbitCamera.transform.forward);
            float distance = Vector3.Distance(posFrom, posTo);
            quad.localScale = new Vector3(1.0f, distance, 1.0f);
            MaterialPropertyBlock props = new MaterialPropertyBlock();
            mr.GetPropertyBlock(props);
            props.SetFloat(Orbital.rallyLineStretch, distance * orbitalStretch);
            mr.SetPropertyBlock(props);
        }

        public void OnRequest()
        {
            quad.gameObject.SetActive(true);
        }

        public void OnReturn()
        {
            from = null;
            to = null;
        }
    }
}
