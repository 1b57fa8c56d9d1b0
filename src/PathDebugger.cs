/*
 * Draws debug markers on every physics tick for whichever DebugMode is selected, reading the
 * simulation, the unit selection and the mouse position. FixedUpdate does nothing until the
 * simulation is loaded, then dispatches to one drawing routine. Several routines choose a ground
 * or an orbital variant from the current game view. Markers go through Helpers.AddHelper with a
 * position, two numbers and an optional colour, and some modes also print values to the console.
 * Only PathFinder clears earlier markers, and only TileInfo moves debugSphere.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Brinetor
{
    public class PathDebugger : MonoBehaviour
    {
        public enum DebugMode { nothing, unitPath, pathFinder, unitTarget, groundLinks, bugAttacks, straightLine, tileInfo, groundMeetingPoint }
        /// <summary>
        /// Zero is the first enum member, nothing, so a fresh component draws nothing until a mode
        /// is chosen.
        /// </summary>
        public DebugMode debugMode = 0;

        /// <summary>
        /// Positioned by TileInfo on the hovered tile; it must be assigned before tileInfo mode is
        /// used.
        /// </summary>
        public Transform debugSphere;


        // Start is called before the first frame update
        void Start()
        {
            
        }

        // FixedUpdate is called every fixed framerate frame
        void FixedUpdate()
        {
            if (SimManager.instance.SimIsLoaded() == false) { return; }

            switch (debugMode)
            {
                case DebugMode.nothing:
                    break;
                case DebugMode.unitPath:
                    // The two view checks are separate ifs, so a view that is neither ground nor
                    // orbital draws nothing in this mode.
                    if (GameManager.instance.gameView == GameManager.GameView.ground) { UnitPathGround(); }
                    if (GameManager.instance.gameView == GameManager.GameView.orbital) { UnitPathOrbital(); }
                    break;
                case DebugMode.pathFinder:
                    PathFinder();
                    break;
                case DebugMode.unitTarget:
                    UnitTarget();
                    break;
                case DebugMode.groundLinks:
                    if (GameManager.instance.gameView == GameManager.GameView.ground) { GroundLinks(); }
                    if (GameManager.instance.gameView == GameManager.GameView.orbital) { OrbitLinks(); }
                    break;
                case DebugMode.bugAttacks:
                    BugAttacks();
                    break;
                case DebugMode.straightLine:
                    StraightLine();
                    break;
                case DebugMode.tileInfo:
                    TileInfo();
                    break;
                case DebugMode.groundMeetingPoint:
                    GoundMeetingPoint();
                    break;
            }
            
        }

        /// <summary>
        /// Shows the area under the mouse. The water meeting point is drawn in blue and the ground
        /// meeting point in green, both recomputed through FindMeetingPoint rather than read from
        /// the area, plus one marker at each of the area's four corners. Returns early when the
        /// area has no stored ground meeting, even if a water one could be found.
        /// </summary>
        void GoundMeetingPoint()
        {
            Point point = Ground.instance.groundCam.GetMousePoint();
            Area area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.groundMeeting == null) { return; }

            Point meetingW = SimManager.instance.sim.areas.FindMeetingPoint(area, UnitBlueprint.MovementType.water);
            if (meetingW != null)
                Helpers.AddHelper(meetingW, 1, 0.1f, Color.blue);

            Point meetingG = SimManager.instance.sim.areas.FindMeetingPoint(area, UnitBlueprint.MovementType.ground);
            if (meetingG != null)
                Helpers.AddHelper(meetingG, 1, 0.1f, Color.green);

            // Corners are areaPoint times areaSize. With areaSize 10 and areaPoint (3,2), the
            // markers land at (30,20), (40,30), (30,30) and (40,20).
            Helpers.AddHelper(new Point(area.areaPoint.x * Area.areaSize, area.areaPoint.y * Area.areaSize), 2, 0.1f);
            Helpers.AddHelper(new Point(area.areaPoint.x * Area.areaSize + Area.areaSize, area.areaPoint.y * Area.areaSize + Area.areaSize), 2, 0.1f);
            Helpers.AddHelper(new Point(area.areaPoint.x * Area.areaSize, area.areaPoint.y * Area.areaSize + Area.areaSize), 2, 0.1f);
            Helpers.AddHelper(new Point(area.areaPoint.x * Area.areaSize + Area.areaSize, area.areaPoint.y * Area.areaSize), 2, 0.1f);
        }

        void StraightLine()
        {
            if (Select.instance.selectedUnits.Count == 0) { return; }

            // The line runs from the first selected unit's position to the point under the mouse.
            Helpers.AddHelpers(Utils.GetStraightLine(Select.instance.selectedUnits[0].point, GameManager.instance.PointUnderMouse()), 0.5f, 0.1f, Color.white);
        }

        /// <summary>
        /// Applies when the first selected unit is running a moveTo action. Marks each tile of its
        /// current path, with the entry at pathIndex in red, and every long-path meeting point in
        /// blue with a larger second argument.
        /// </summary>
        void UnitPathGround()
        {
            if (Select.instance.selectedUnits.Count > 0 && Select.instance.selectedUnits[0].CurrentAction() != null)
            {
                if (Select.instance.selectedUnits[0].CurrentAction().type == Action.Type.moveTo)
                {
                    ActionMoveTo action = Select.instance.selectedUnits[0].CurrentAction() as ActionMoveTo;

                    if (action.path != null)
                    {
                        for (int i = 0; i < action.path.Count; i++)
                        {
                            if (i == action.pathIndex)
                                Helpers.AddHelper(action.path[i], 0.1f, 0.1f, Color.red);
                            else
                                Helpers.AddHelper(action.path[i], 0.1f, 0.1f);
                        }
                    }

          
                    if (action.longPath != null)
                    {
                        for (int j = 0; j < action.longPath.Count; j++)
                        {
                            Helpers.AddHelper(action.longPath[j], 0.8f, 0.1f, Color.blue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orbital counterpart of UnitPathGround. It shows only the long path, with each point
        /// projected by PointToSurfaceVec at height 0.
        /// </summary>
        void UnitPathOrbital()
        {
            if (Select.instance.selectedUnits.Count > 0 && Select.instance.selectedUnits[0].CurrentAction() != null)
            {
                if (Select.instance.selectedUnits[0].CurrentAction().type == Action.Type.moveTo)
                {
                    ActionMoveTo action = Select.instance.selectedUnits[0].CurrentAction() as ActionMoveTo;

                    if (action.longPath != null)
                    {
                        for (int j = 0; j < action.longPath.Count; j++)
                        {
                            Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(action.longPath[j], 0), 50, 0.1f, Color.cyan);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only on a tick that registers a right-click while a unit is selected. It clears all
        /// markers and runs a ground tile search from the unit to the mouse without enemy
        /// avoidance. It then marks every point the search recorded, sized by its cost so far, and
        /// draws the found path in red.
        /// </summary>
        void PathFinder()
        {
            if (Input.GetMouseButtonDown(1) && Select.instance.selectedUnits.Count > 0)
            {
                Helpers.DeleteAllHelpers();
                Pathfinder pathFinder = new Pathfinder(Select.instance.selectedUnits[0].point, Ground.instance.groundCam.GetMousePoint(), UnitBlueprint.MovementType.ground, false);

                foreach (KeyValuePair<Point, float> pair in pathFinder.costSoFar)
                {
                    // The second argument is cost * 0.01 + 0.1, so a point with cost 50 gets 0.6.
                    Helpers.AddHelper(pair.Key, pair.Value * 0.01f + 0.1f, 10);
                }

                for (int i = 0; i < pathFinder.path.Count; i++)
                {
                    // The half-tile offset centres each path marker on its tile, just below zero
                    // height.
                    Helpers.AddHelper(new Vector3(pathFinder.path[i].x + 0.5f, -0.499f, pathFinder.path[i].y + 0.5f), 1, 10, Color.red);
                }
            }
        }

        /// <summary>
        /// Marks the position that objectActionMove reports (blue) next to the unit's simulation
        /// point (yellow), so the two can be compared.
        /// </summary>
        void UnitTarget()
        {
            if (Select.instance.selectedUnits.Count > 0)
            {
                UnitObject UO = UnitManager.instance.GetUnitObject(Select.instance.selectedUnits[0]);

                if (UO != null)
                {
                    Helpers.AddHelper(UO.objectActionMove.WorldPos(Vector3.zero), 0.1f, 0.1f, Color.blue);
                    Helpers.AddHelper(UO.unit.point, 0.1f, 0.1f, Color.yellow);

                }
            }
        }

        /// <summary>
        /// Ground-view inspection of the area nearest the mouse: its ground meeting point in red
        /// and each ground link in magenta. It then draws the nearest water area's meeting point in
        /// blue and its links in cyan. Link markers use cost * 0.05, so a cost of 20 gives 1.
        /// </summary>
        void GroundLinks()
        {
            Point point = Ground.instance.groundCam.GetMousePoint();
            Area area = SimManager.instance.sim.areas.NearestMeetingPoint(point, UnitBlueprint.MovementType.ground);
            if (area != null)
            {
                if (area.groundMeeting != null)
                {
                    Helpers.AddHelper(area.groundMeeting, 1, 0.1f, Color.red);
                }
                    

                if (area.groundLinks != null)
                    for (int i = 0; i<8; i++)
                    {
                        if (area.groundLinks[i] != null)
                        {
                            Helpers.AddHelper(area.groundLinks[i], area.groundLinkCosts[i] * 0.05f, 0.1f, Color.magenta);
                        }
                    }
            }

            Area area2 = SimManager.instance.sim.areas.NearestMeetingPoint(point, UnitBlueprint.MovementType.water);
            // The separator is printed on every tick, followed by each water link cost, so the
            // console output is grouped per tick.
            print("-------------------");
            if (area2 != null)
            {
                if (area2.waterMeeting != null)
                    Helpers.AddHelper(area2.waterMeeting, 1, 0.1f, Color.blue);

                if (area2.waterLinks != null)
                    for (int i = 0; i < 8; i++)
                    {
                        if (area2.waterLinks[i] != null)
                        {
                            float size = area2.waterLinkCosts[i] * 0.05f;
                            print(area2.waterLinkCosts[i]);

                            Helpers.AddHelper(area2.waterLinks[i], size, 0.1f, Color.cyan);
                        }
                    }
            }
        }

        /// <summary>
        /// Orbital version of GroundLinks; it returns when the mouse ray hits no point. Markers are
        /// projected onto the surface and meeting points use 10. Link markers take the raw link
        /// cost, without the 0.05 factor used on the ground view.
        /// </summary>
        void OrbitLinks()
        {
            Point point = Orbital.instance.orbitalCamera.RaycastMouseToPoint();
            if (point == null) { return; }

            Area area = SimManager.instance.sim.areas.NearestMeetingPoint(point, UnitBlueprint.MovementType.ground);
            if (area != null)
            {
                if (area.groundMeeting != null)
                    Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(area.groundMeeting, 0), 10, 0.1f, Color.red);

                if (area.groundLinks != null)
                    for (int i = 0; i < 8; i++)
                    {
                        if (area.groundLinks[i] != null)
                        {
                            Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(area.groundLinks[i], 0), area.groundLinkCosts[i], 0.1f, Color.magenta);
                        }
                    }
            }

            Area area2 = SimManager.instance.sim.areas.NearestMeetingPoint(point, UnitBlueprint.MovementType.water);

            if (area2 != null)
            {
                if (area2.waterMeeting != null)
                    Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(area2.waterMeeting, 0), 10, 0.1f, Color.blue);

                if (area2.waterLinks != null)
                    for (int i = 0; i < 8; i++)
                    {
                        if (area2.waterLinks[i] != null)
                        {
                            Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(area2.waterLinks[i], 0), area2.waterLinkCosts[i], 0.1f, Color.cyan);
                        }
                    }
            }
        }

        /// <summary>
        /// Marks every stored bug attack point and prints how many there are, on every tick.
        /// </summary>
        void BugAttacks()
        {
            foreach (BugAttack attack in SimManager.instance.sim.simData.bugAttacks)
            {
                Helpers.AddHelper(attack.point, 0.5f, 0.1f);
            }

            print(SimManager.instance.sim.simData.bugAttacks.Count);
        }

        /// <summary>
        /// Moves debugSphere onto the tile under the mouse and prints its coordinates; nothing
        /// happens when no tile is under the mouse.
        /// </summary>
        void TileInfo()
        {
            Point p = GameManager.instance.PointUnderMouse();
            if (p == null) { return; }

            debugSphere.position = Grid.PointToVec3(p);
            print(p);
        }
    }
}
