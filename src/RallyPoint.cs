/*
 * Lets the player pick and show the rally point of the selected building, in ground or orbital
 * view, with one marker and line shared by all buildings. StartRally enters set mode: the hovered
 * tile is tested with IsPossible every frame, and a left click stores it as building.rallyPoint.
 * ShowRally enters showRally mode, which only draws the stored point. Update handles the ground
 * view, while orbital drawing runs only through the public ShowOrbital. Both paths cancel once the
 * selection leaves the building, and CancelRally also hides every line drawn by RallyPoints.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    public class RallyPoint : MonoBehaviour
    {
        public static RallyPoint instance;

        public Transform marker, line, line2;
        public Building building;
        public Material lineMat;

        /// <summary>
        /// set means the player is picking a point, showRally draws the stored point, and off draws
        /// nothing; RallyLine also checks for off.
        /// </summary>
        public enum RallyMode { set, showRally, off }
        public RallyMode rallyMode;

        /// <summary>
        /// lineWidthScaler sets the ground line width, lineStretch sets the texture repeats per
        /// unit of length, and lineSpeed sets the texture scroll speed.
        /// </summary>
        public float lineWidthScaler, lineSpeed, lineStretch;
        public OrbitalCamera orbitalCamera;

        void Awake()
        {
            instance = this;
        }

        public void StartRally(Building building)
        {
            enabled = true;
            this.building = building;
            marker.gameObject.SetActive(true);
            line.gameObject.SetActive(true);
            rallyMode = RallyMode.set;
        }

        public void ShowRally(Building building)
        {
            // While a point is being picked, requests just to show one are ignored, so picking
            // isn't cut short.
            if(rallyMode == RallyMode.set) { return; }

            enabled = true;
            this.building = building;
            marker.gameObject.SetActive(true);
            line.gameObject.SetActive(true);
            rallyMode = RallyMode.showRally;
        }

        public void CancelRally()
        {
            building = null;
            enabled = false;
            marker.gameObject.SetActive(false);
            line.gameObject.SetActive(false);
            rallyMode = RallyMode.off;
            // Cancelling also returns every pooled RallyLine, so the buildings' rally lines vanish
            // together with the marker.
            RallyPoints.instance.HideAll();
        }

        void Update()
        {
            if (!SimManager.instance.SimIsLoaded()) { return; }

            // The rally is cancelled whenever nothing is selected or the selected building's point
            // differs from this building's point.
            if (building == null) { return; }

            //Cancel if this building is unselected
            if (Select.instance.selectedBuilding == null || Select.instance.selectedBuilding.point != building.point)
            {
                CancelRally();
                return;
            }

            switch(rallyMode)
            {
                case RallyMode.set:
                    if (GameManager.instance.gameView == GameManager.GameView.ground)
                    {
                        SetGround();
                    }
                    break;

                case RallyMode.showRally:
                    if (GameManager.instance.gameView == GameManager.GameView.ground)
                    {
                        ShowGround(building.rallyPoint);
                    }
                    break;
            }
        }

        void SetGround()
        {
            // While the pointer is over the UI the whole frame is skipped, so the marker and line
            // keep their last position. Outside the UI, Escape or holding the right button cancels
            // picking.
            if (MouseOverUI.IsMouseOverUI()) { return; }

            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButton(1))
            {
                CancelRally();
                return;
            }

            Point mousePoint = Ground.instance.groundCam.GetMousePoint();
            // The marker follows the hovered tile even when that tile is invalid; only the line is
            // hidden in that case.
            marker.position = Grid.PointToVec3(mousePoint) + Utils.halfVec;

            bool possible = IsPossible(mousePoint);

            if (possible)
            {
                if (building.type == Building.Type.launchPad)
                {
                    // These labels replace any hint that IsPossible wrote; when the tile is
                    // invalid, that hint (such as the one for ports) stays.
                    CursorInfo.forceString = Localize.Translate("Set target");
                }
                else
                {
                    CursorInfo.forceString = Localize.Translate("Set rally point");
                }
                GameCursor.instance.ForceCursor(GameCursor.CursorType.setRally);
                line.gameObject.SetActive(true);
                ShowGround(mousePoint);
            }
            else
            {
                line.gameObject.SetActive(false);
            }

            // A click counts on the frame the left button is released, and only on a valid tile.
            if (Input.GetMouseButtonUp(0) && possible)
            {
                building.rallyPoint = mousePoint;

                //set unit rally
                if (building.type != Building.Type.spaceShuttleRamp)
                {
                    // Except for space shuttle ramps, idle people near the building, with no
                    // workplace and no queued actions, are sent to the new point at once.
                    foreach (Unit unit in UnitManager.instance.UnitsAroundTile(building.point, false))
                    {
                        if (unit.GetBlueprint().isPerson && unit.GetWorkplace() == null && unit.actions.Count == 0)
                        {
                            unit.RallyTo(building.rallyPoint, true);
                        }
                    }
                }
                Sound.instance.PlayInterface(9);
                // CancelRally runs only after the point is stored, ending set mode and hiding the
                // marker.
                CancelRally();
                Select.instance.SuspendClick();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelRally();
            }
        }

        bool IsPossible(Point mousePoint)
        {
            // Launch pads accept any tile, and shuttle ramps accept any tile that ground units can
            // cross; for other buildings the rule depends on the blueprint's rallyPointMove.
            if (building.type == Building.Type.launchPad) { return true; }

            if (building.type == Building.Type.spaceShuttleRamp)
            {
                return UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, mousePoint);
            }

            bool possible = false;

            // A ground target must be crossable and must be reached by either the Pathfinder or
            // the LongPathfinder from the building's tile; if both fail, the target is rejected.
            if (building.GetBlueprint().rallyPointMove == UnitBlueprint.MovementType.ground)
            {
                possible = UnitManager.instance.CanMoveOver(building.GetBlueprint().rallyPointMove, mousePoint);

                if (possible)
                {
                    Pathfinder connectionPathfinder = new Pathfinder(building.point, mousePoint, building.GetBlueprint().rallyPointMove, false);
                    LongPathfinder longPathfinder = new LongPathfinder(building.point, mousePoint, building.GetBlueprint().rallyPointMove);
                    if (connectionPathfinder.path.Count == 0 && longPathfinder.longPath.Count == 0)
                    {
                        possible = false;
                    }
                }
            }
            if (building.GetBlueprint().rallyPointMove == UnitBlueprint.MovementType.water)
            {
                // Water routes start from the building's water move point; without one, the target
                // stays rejected.
                Point fromMovePoint = building.MovePoint(UnitBlueprint.MovementType.water);
                if (fromMovePoint != null)
                {
                    possible = UnitManager.instance.CanMoveOver(building.GetBlueprint().rallyPointMove, mousePoint);
                    if (possible)
                    {
                        Pathfinder connectionPathfinder = new Pathfinder(fromMovePoint, mousePoint, building.GetBlueprint().rallyPointMove, false);
                        LongPathfinder longPathfinder = new LongPathfinder(fromMovePoint, mousePoint, building.GetBlueprint().rallyPointMove);
                        if (connectionPathfinder.path.Count == 0 && longPathfinder.longPath.Count == 0)
                        {
                            possible = false;
                        }
                    }
                }
            }

            // Ports override the results above. A tile that isn't a port only needs to be
            // crossable with the rallyPointMove type, while another port is accepted only when a
            // water path links the two ports' move points. The hint text is set on every check.
            if (building.type == Building.Type.port)
            {
                Building cursorBuilding = BuildingManager.instance.GetBuilding(mousePoint);

                CursorInfo.forceString = Localize.Translate("Select land or another port");
                if (cursorBuilding == null || cursorBuilding.type != Building.Type.port)
                {
                    possible = UnitManager.instance.CanMoveOver(building.GetBlueprint().rallyPointMove, mousePoint);
                }
                else
                {
                    Point fromMovePoint = building.MovePoint(UnitBlueprint.MovementType.water);
                    Point toMovePoint = cursorBuilding.MovePoint(UnitBlueprint.MovementType.water);
                    if (fromMovePoint != null && toMovePoint != null)
                    {
                        possible = true;

                        Pathfinder connectionPathfinder = new Pathfinder(fromMovePoint, toMovePoint, UnitBlueprint.MovementType.water, false);
                        LongPathfinder longPathfinder = new LongPathfinder(fromMovePoint, toMovePoint, UnitBlueprint.MovementType.water);
                        if (connectionPathfinder.path.Count == 0 && longPathfinder.longPath.Count == 0)
                        {
                            possible = false;
                        }
                    }
                }
            }

            // For a building that isn't a port, movement types other than ground or water give
            // false.
            return possible;
        }

        /// <summary>
        /// Draws only when called, and unlike Update it doesn't check the current view.
        /// </summary>
        public void ShowOrbital()
        {
            if (!SimManager.instance.SimIsLoaded()) { return; }

            if (building == null) { return; }

            //Cancel if this building is unselected
            if (Select.instance.selectedBuilding == null || Select.instance.selectedBuilding.point != building.point)
            {
                CancelRally();
                return;
            }

            switch (rallyMode)
            {
                case RallyMode.set:
                    SetOrbital();
                    break;

                case RallyMode.showRally:
                    line.gameObject.SetActive(true);
                    ShowOrbital(building.rallyPoint);
                    break;
            }
        }

        void SetOrbital()
        {
            if (MouseOverUI.IsMouseOverUI()) { return; }

            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButton(1))
            {
                CancelRally();
                return;
            }

            Point mousePoint = Orbital.instance.orbitalCamera.RaycastMouseToPoint();
            // When the raycast gives no point, the frame is skipped and the line keeps its last
            // state.
            if (mousePoint == null) { return; }

            bool possible = IsPossible(mousePoint);

            if (possible)
            {
                if (building.type == Building.Type.launchPad)
                {
                    CursorInfo.forceString = Localize.Translate("Set target");
                }
                else
                {
                    CursorInfo.forceString = Localize.Translate("Set rally point");
                }
                GameCursor.instance.ForceCursor(GameCursor.CursorType.setRally);
                line.gameObject.SetActive(true);

                // Both ends are projected to the same distance from the orbit camera.
                Vector3 posFrom = Project(building.point);
                Vector3 posTo = Project(mousePoint);

                line.position = posFrom + (posTo - posFrom) * 0.5f;
                line.LookAt(posTo, -orbitalCamera.orbitCamera.transform.forward);
                float distance = Vector3.Distance(posFrom, posTo);
                line2.localScale = new Vector3(1.0f, distance, 1.0f);
                // Orbital lines use half the ground texture repeat: a 5-unit line with lineStretch
                // 2 repeats 5 times here but 10 times on the ground. The offset moves by lineSpeed
                // per second, which scrolls the texture.
                lineMat.mainTextureScale = new Vector2(1.0f, distance * lineStretch * 0.5f);
                lineMat.mainTextureOffset = new Vector2(0.0f, lineMat.mainTextureOffset.y - Time.deltaTime * lineSpeed);
            }
            else
            {
                line.gameObject.SetActive(false);
            }

            if (Input.GetMouseButtonUp(0) && possible)
            {
                // Unlike picking on the ground, setting a point from orbit doesn't send nearby
                // units to it.
                building.rallyPoint = mousePoint;

                Sound.instance.PlayInterface(9);
                CancelRally();
                line.gameObject.SetActive(false);
                Select.instance.SuspendClick();
            }
        }

        Vector3 Project(Point point)
        {
            // Same projection as in RallyLine, 100 units from the camera, but using this
            // component's orbitalCamera field.
            Vector3 pos = orbitalCamera.PointToSurfaceVec(point, 0) - orbitalCamera.orbitCamera.transform.position;
            pos.Normalize();
            return orbitalCamera.orbitCamera.transform.position + pos * 100.0f;
        }

        void ShowGround(Point point)
        {
            // Moves the shared marker to the given tile and stretches line2 between the building's
            // and the marker's tile centres. lineMat is changed directly, so every renderer that
            // uses this material scrolls with it.
            Vector3 markerPos = Grid.PointToVec3(point) + Utils.halfVec;
            marker.position = markerPos;

            //LookAt
            Vector3 buildingPos = Grid.PointToVec3(building.point) + Utils.halfVec;
            Vector3 between = buildingPos + (marker.position - buildingPos) * 0.5f;
            line.position = between;
            line.LookAt(marker.position);

            //material
            float distance = Vector3.Distance(buildingPos, marker.position);
            line2.localScale = new Vector3(lineWidthScaler, distance, 1.0f);
            lineMat.mainTextureScale = new Vector2(1.0f, distance * lineStretch);
            lineMat.mainTextureOffset = new Vector2(0.0f, lineMat.mainTextureOffset.y - Time.deltaTime * lineSpeed);
        }

        void ShowOrbital(Point point)
        {
            Vector3 posFrom = Project(building.point);
            Vector3 posTo = Project(point);

            line.position = posFrom + (posTo - posFrom) * 0.5f;
            line.LookAt(posTo, -orbitalCamera.orbitCamera.transform.forward);
            float distance = Vector3.Distance(posFrom, posTo);
            line2.localScale = new Vector3(1.0f, distance, 1.0f);
            lineMat.mainTextureScale = new Vector2(1.0f, distance * lineStretch * 0.5f);
            lineMat.mainTextureOffset = new Vector2(0.0f, lineMat.mainTextureOffset.y - Time.deltaTime * lineSpeed);
        }
    }
}
