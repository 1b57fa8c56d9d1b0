/*
 * Divides the map into square areas of Area.areaSize cells, kept row-major in one array, and
 * answers spatial questions by visiting only the areas near a point. Construction builds the grid
 * and starts Populate. Populate runs on a worker thread and either finds ground and water meeting
 * points and the links between neighbouring areas, or loads cached links. It then indexes every
 * city cell as a house of its area. Buildings, units, enemies and hives are registered into
 * per-area lists as they appear, move and vanish, and activeAreas keeps the areas holding units or
 * buildings. The Find, Look and Get queries filter those lists by range and state and usually take
 * the lowest-priority entry of a priority queue; relinking near changed structures is queued and
 * drained in batches by RelinkAreas.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Priority_Queue;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;

namespace Brinetor
{
    /// <summary>
    /// One instance is built per Sim. The dimensions and populatingAreas are static, so they are
    /// shared by every instance and set by whichever instance was constructed last.
    /// </summary>
    public class Areas
    {
        /// <summary>
        /// The eight neighbour offsets in a fixed rotation starting at +x. Index d means the same
        /// direction here, in areaDIRS and in areaDIRSx4.
        /// </summary>
        public static readonly Point[] DIRS =
            {
            new Point(1, 0),
            new Point(1, -1),
            new Point(0, -1),
            new Point(-1, -1),
            new Point(-1, 0),
            new Point(-1, 1),
            new Point(0, 1),
            new Point(1, 1)
        };

        /// <summary>
        /// The same eight offsets as area coordinates. groundLinks[d] of an area links toward
        /// areaPoint + areaDIRS[d], and FillPetals builds petal d from entry d.
        /// </summary>
        public static readonly AreaPoint[] areaDIRS =
        {
            new AreaPoint(1, 0),
            new AreaPoint(1, -1),
            new AreaPoint(0, -1),
            new AreaPoint(-1, -1),
            new AreaPoint(-1, 0),
            new AreaPoint(-1, 1),
            new AreaPoint(0, 1),
            new AreaPoint(1, 1)
        };

        /// <summary>
        /// The same eight directions, each scaled by four areas and kept in the same index order.
        /// </summary>
        public static readonly AreaPoint[] areaDIRSx4 =
        {
            new AreaPoint(4, 0),
            new AreaPoint(4, -4),
            new AreaPoint(0, -4),
            new AreaPoint(-4, -4),
            new AreaPoint(-4, 0),
            new AreaPoint(-4, 4),
            new AreaPoint(0, 4),
            new AreaPoint(4, 4)
        };

        /// <summary>
        /// For each direction d, a list of area offsets that FindWaterLinks tries in order when
        /// looking for a water neighbour. It holds the unit step plus a 3×3 block centred three
        /// areas out. FillPetals fills it at the start of every RunPopulate.
        /// </summary>
        public List<AreaPoint>[] petals = new List<AreaPoint>[8];

        /// <summary>
        /// Owning simulation; its safe lists are read when queuing relinks and are updated when
        /// enemies and hives are registered.
        /// </summary>
        private Sim sim;

        /// <summary>
        /// Row-major grid of every area: the area at column x, row y sits at y * areasWidth + x.
        /// Populate fills this array in place and assigns it back when the run succeeds.
        /// </summary>
        public Area[] areas;
        /// <summary>
        /// Number of area columns, mapWidth / areaSize with integer division. For example, a
        /// 512-cell wide map with areaSize 16 gives 32 columns.
        /// </summary>
        public static int areasWidth;
        /// <summary>
        /// Number of area rows, computed the same way from mapHeight.
        /// </summary>
        public static int areasHeight;

        /// <summary>
        /// True while a RunPopulate worker is running; every exit path of the worker clears it
        /// again. RelinkAreas does nothing while it is set, so queued relinks wait until the bulk
        /// rebuild has finished.
        /// </summary>
        public static bool populatingAreas = false;


        /// <summary>
        /// Token source of the most recent Populate run. StopPopulate cancels through it, and the
        /// run clears it when it ends if it is still its own.
        /// </summary>
        private System.Threading.CancellationTokenSource cts;
        /// <summary>
        /// Areas whose storage buildings must refresh their connections. AddRefreshArea adds each
        /// area at most once, and RefreshAreas drains the list.
        /// </summary>
        private List<Area> areasToRefresh;
        /// <summary>
        /// FIFO of areas whose ground links must be recomputed. AddRelinkArea enqueues an area only
        /// if it is not already waiting, and RelinkAreas dequeues at most 16 per call.
        /// </summary>
        private Queue<Area> areasToRelink;
        /// <summary>
        /// Areas that currently hold registered units or buildings, keyed by area coordinate.
        /// Entries are added on registration and removed once both the unit and building lists of
        /// the area are empty.
        /// </summary>
        public Dictionary<AreaPoint, Area> activeAreas;
        /// <summary>
        /// Radius in cells that CanSpawnBugs keeps clear of houses, units and finished buildings.
        /// </summary>
        public static int minClearSpawnRange = 10;


        /// <summary>
        /// Builds a fresh Area for every grid slot and then starts Populate without awaiting it.
        /// The constructor therefore returns while links are still being computed, and until then
        /// the areas have no meeting points or links.
        /// </summary>
        public Areas(Sim sim)
        {
            // The static flag is cleared here before any run has started; RunPopulate sets it
            // again on its worker.
            populatingAreas = false;
            this.sim = sim;

            // Integer division drops a partial strip. With areaSize 16 and mapWidth 100 this gives
            // 6 columns covering cells 0 to 95.
            areasWidth = Grid.mapWidth / Area.areaSize;
            areasHeight = Grid.mapHeight / Area.areaSize;
            areas = new Area[areasWidth * areasHeight];

            // Each slot receives the area whose AreaPoint equals its column and row, so
            // areas[i].areaPoint always matches its index.
            for (int x = 0; x < areasWidth; x++)
            {
                for (int y = 0; y < areasHeight; y++)
                {
                    areas[y * areasWidth + x] = new Area(new AreaPoint(x, y));
                }
            }

            areasToRefresh = new List<Area>();
            areasToRelink = new Queue<Area>();
            activeAreas = new Dictionary<AreaPoint, Area>();
            // The returned Task is discarded. Populate catches its own exceptions, so failures are
            // logged rather than lost in the unobserved task.
            Populate();
        }

        /// <summary>
        /// Runs one population pass and stores its result in areas. RunPopulate fills the array it
        /// is given and returns that same array, so the assignment keeps the same instance on
        /// success. Meeting points and links are therefore written in place while the run is still
        /// going. A newer call cancels an older run before starting its own.
        /// </summary>
        public async Task Populate()
        {
            // The older run's token is cancelled first. That run notices at its next token check,
            // throws, and stops writing into the areas.
            StopPopulate();

            // The source is held in a local so the finally block disposes this run's source even
            // if a later Populate has already replaced cts.
            CancellationTokenSource runCts = new CancellationTokenSource();
            cts = runCts;

            try
            {
                // A failed run returns null; the areas it was given stay in place.
                areas = await RunPopulate(areas, runCts.Token) ?? areas;
            }
            catch (System.OperationCanceledException)
            {
                // A cancelled run leaves areas as they are, including whatever the worker had
                // already written into them in place.
                UnityEngine.Debug.Log("Areas.Populate cancelled.");
            }
            catch (System.Exception ex)
            {
                // Exceptions raised outside the worker's own catch, such as from the await itself,
                // are logged here and the areas stay as they were.
                UnityEngine.Debug.LogException(ex);
            }
            finally
            {
                // Each run disposes its own token source and clears cts only while it is still
                // its own; StopPopulate only cancels it.
                runCts.Dispose();
                if (cts == runCts)
                {
                    cts = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds all eight petals before any water linking needs them. Petal d is centred three
        /// steps out along areaDIRS[d]; for d = 0 the stem is (1,0) and the centre is (3,0).
        /// </summary>
        public void FillPetals()
        {
            for (int d = 0; d < 8; d++)
            {
                FillPetal(d, areaDIRS[d], new AreaPoint(areaDIRS[d].x * 3, areaDIRS[d].y * 3));
            }
        }

        /// <summary>
        /// Builds one petal: the stem offset first, then the nine offsets of the 3×3 block around
        /// center. For center (3,0) those are x from 2 to 4 and y from -1 to 1.
        /// </summary>
        private void FillPetal(int leave, AreaPoint stem, AreaPoint center)
        {
            List<AreaPoint> petal = new List<AreaPoint>();
            petal.Add(stem);
            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    petal.Add(new AreaPoint(center.x + x, center.y + y));
                }
            }

            // The petal is stored in ascending order of Point.DistanceFromZero, so FindWaterLinks
            // tries nearer offsets before farther ones. OrderBy is a stable sort, so offsets with
            // equal distance keep the order in which they were added.
            petals[leave] = new List<AreaPoint>(petal.OrderBy(x => Point.DistanceFromZero(new Point(x.x, x.y))));
        }

        /// <summary>
        /// Does the whole population on a thread-pool thread. The order is: petals, then meeting
        /// points (ground before water, because the water pass reads groundMeeting), then ground
        /// links, water links and a save; otherwise a cache load. After that it queues relinks
        /// around bridges, walls and depots and rebuilds the house lists. It returns the given
        /// array on success, returns null on a failure, and rethrows cancellation.
        /// </summary>
        private async Task<Area[]> RunPopulate(Area[] areas, System.Threading.CancellationToken token)
        {
            return await Task.Run(() =>
            {
                // Set on the worker itself, so the flag reads true only while this body is
                // actually running.
                populatingAreas = true;
                try
                {
                    // One counter serves all four progress loops and is not reset between them. It
                    // counts columns, so a progress line appears about every 51 columns.
                    int workCount = 0;
                    // Times the whole run; the elapsed time is logged after the link phase and
                    // again at the end.
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    // FindWaterLinks reads petals later in this run, so they must exist before the
                    // link phase.
                    FillPetals();

                    // Links are rebuilt when the cached Links.bytes is missing or a relink was
                    // requested; otherwise the cached file is loaded. A rebuild ends by saving,
                    // which replaces the cache. A partial relink starts from the cached links, so
                    // the areas outside its rectangle keep theirs; without a cache it links the
                    // whole map.
                    bool cached = System.IO.File.Exists(PathsAndDirs.DataPath() + "Links.bytes");
                    bool partialRelink = Grid.instance.relinkType == Grid.RelinkType.partial && cached;
                    if (!cached || Grid.instance.relinkType != Grid.RelinkType.none)
                    {
                        // Loading first gives every area its cached links. The two meeting-point
                        // passes below still run over every area of the map, while only the link
                        // passes are limited to the relink rectangle.
                        if (partialRelink)
                        {
                            new LinkSaveLoad().Load(areas);
                        }
                        for (int x = 0; x < areasWidth; x++)
                        {
                            // Cancellation is checked once per column. The flag is cleared before
                            // throwing, and the catch below clears it again.
                            if (token.IsCancellationRequested)
                            {
                                populatingAreas = false;
                                token.ThrowIfCancellationRequested();
                            }
                            workCount++;
                            if (workCount > 50)
                            {
                                // Progress is the column's share of the width, floored. Column 32
                                // of 64 gives floor(0.5 × 100) = 50 percent.
                                UnityEngine.Debug.Log("Ground meet points " + Mathf.FloorToInt(((float)x / areasWidth) * 100f).ToString() + "%");
                                workCount = 0;
                            }

                            for (int y = 0; y < areasHeight; y++)
                            {
                                // groundMeeting stays null when no candidate cell near the centre
                                // has free ground around it. Such areas get no ground links,
                                // because FindLinkGround needs a meeting point at both ends.
                                areas[y * areasWidth + x].groundMeeting = FindMeetingPoint(areas[y * areasWidth + x], UnitBlueprint.MovementType.ground);
                            }
                        }

                        for (int x = 0; x < areasWidth; x++)
                        {
                            if (token.IsCancellationRequested)
                            {
                                populatingAreas = false;
                                token.ThrowIfCancellationRequested();
                            }
                            workCount++;
                            if (workCount > 50)
                            {
                                UnityEngine.Debug.Log("Water meet points " + Mathf.FloorToInt(((float)x / areasWidth) * 100f).ToString() + "%");
                                workCount = 0;
                            }
                            for (int y = 0; y < areasHeight; y++)
                            {
                                int index = y * areasWidth + x;
                                // An area with no ground meeting point gets a water search only
                                // when both its column and row are multiples of four, for example
                                // (0,0), (4,0) and (0,4). Other such areas are not searched and
                                // keep whatever waterMeeting they already had.
                                if (areas[index].groundMeeting == null)
                                {
                                    if (x % 4 == 0 && y % 4 == 0)
                                    {
                                        FindWaterMeetingPoints(areas[index]);
                                    }
                                }
                                else
                                {
                                    FindWaterMeetingPoints(areas[index]);
                                }
                            }
                        }
                        UnityEngine.Debug.Log("Found meet points");

                        // The link passes cover the whole grid by default, with exclusive upper
                        // bounds.
                        int minX = 0;
                        int minY = 0;
                        int maxX = areasWidth;
                        int maxY = areasHeight;
                        if (partialRelink)
                        {
                            // A partial relink limits them to Grid.instance's rectangle converted
                            // to area units. y2 gives the lower row and y1 the upper one, so the
                            // rectangle must have y2 ≤ y1. With areaSize 16, x1 = 40 and x2 = 100
                            // give columns 2 to 5, because 100 / 16 = 6 is exclusive.
                            minX = Grid.instance.x1 / Area.areaSize;
                            maxX = Grid.instance.x2 / Area.areaSize;
                            minY = Grid.instance.y2 / Area.areaSize;
                            maxY = Grid.instance.y1 / Area.areaSize;
                        }

                        for (int x = minX; x < maxX; x++)
                        {
                            workCount++;
                            if (workCount > 50)
                            {
                                // The percentage is measured against the full width, so a partial
                                // relink reports from its first column's share rather than from
                                // zero.
                                UnityEngine.Debug.Log("Ground links " + Mathf.FloorToInt(((float)x / areasWidth) * 100f).ToString() + "%");
                                workCount = 0;
                            }
                            for (int y = minY; y < maxY; y++)
                            {
                                int index = y * areasWidth + x;
                                // Each of the eight directions gets a link point and a cost. When
                                // FindLinkGround finds no link it returns null with cost 0, which
                                // overwrites any earlier link in that slot.
                                for (int dir = 0; dir < 8; dir++)
                                {
                                    float cost = 0;
                                    areas[index].groundLinks[dir] = FindLinkGround(areas[index], areaDIRS[dir], out cost);
                                    areas[index].groundLinkCosts[dir] = cost;
                                }
                            }
                        }
                        UnityEngine.Debug.Log("Found ground links");

                        for (int x = minX; x < maxX; x++)
                        {
                            workCount++;
                            if (workCount > 50)
                            {
                                UnityEngine.Debug.Log("Water links " + Mathf.FloorToInt(((float)x / areasWidth) * 100f).ToString() + "%");
                                workCount = 0;
                            }
                            for (int y = minY; y < maxY; y++)
                            {
                                int index = y * areasWidth + x;
                                // The same four-area lattice rule as the water meeting pass, so
                                // water links are searched only for areas that had a water meeting
                                // search.
                                if (areas[index].groundMeeting == null)
                                {
                                    if (x % 4 == 0 && y % 4 == 0)
                                    {
                                        FindWaterLinks(areas[index]);
                                    }
                                }
                                else
                                {
                                    FindWaterLinks(areas[index]);
                                }
                            }
                        }
                        UnityEngine.Debug.Log("Found water links");

                        LinkSaveLoad link = new LinkSaveLoad();
                        // Saving replaces the cached link file with the state just computed, so
                        // the next start can load it instead of rebuilding.
                        link.Save(areas);
                        UnityEngine.Debug.Log("meetPoints and ground links populated in " + stopWatch.ElapsedMilliseconds.ToString());
                    }
                    else
                    {
                        LinkSaveLoad link = new LinkSaveLoad();
                        // Cached path: no searching at all; meeting points and links come from the
                        // file.
                        link.Load(areas);
                    }

                    // Every bridge, wall or depot in the building safe list queues the 3×3 block
                    // of areas around it. RelinkAreas recomputes those later, once populatingAreas
                    // has been cleared.
                    if (sim.safeListBuildings != null && sim.safeListBuildings.Count > 0)
                    {
                        for (int z = sim.safeListBuildings.Count - 1; z > 0; z--)
                        {
                            if (token.IsCancellationRequested)
                            {
                                populatingAreas = false;
                                token.ThrowIfCancellationRequested();
                            }
                            if (sim.safeListBuildings[z].GetBlueprint().functionBridge || sim.safeListBuildings[z].GetBlueprint().functionWall ||
                                sim.safeListBuildings[z].GetBlueprint().functionDepot)
                            {
                                AddRelinkArea(sim.safeListBuildings[z].point);
                            }
                        }
                    }

                    // This log and the other isEditor logs run only inside the Unity editor.
                    if (UnityEngine.Application.isEditor)
                    {
                        UnityEngine.Debug.Log($"Relinking {areasToRelink.Count} areas");
                    }

                    int houseCount = 0;
                    // Every city-biome cell on the map is listed as a house in its area; the lists
                    // of an earlier run are dropped first. The token is checked per cell because
                    // this scan covers the whole map.
                    foreach (Area area in areas)
                    {
                        area.houses = null;
                    }
                    // Scans every cell of the map, checking the token per column and per cell. A
                    // cell counts as a house when its biome type is city.
                    for (int x = 0; x < Grid.mapWidth; x++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            populatingAreas = false;
                            token.ThrowIfCancellationRequested();
                        }
                        for (int y = 0; y < Grid.mapHeight; y++)
                        {
                            if (token.IsCancellationRequested)
                            {
                                populatingAreas = false;
                                token.ThrowIfCancellationRequested();
                            }
                            Point point = new Point(x, y);
                            Biome biome = Grid.instance.GetBiome(point);
                            if (biome != null && biome.type == Biome.BiomeType.city)
                            {
                                // Cells in rows below the last full area row give no area, because
                                // GetAreaByAreaPoint returns null for them, and are left out of
                                // the lists.
                                Area area = GetAreaFromWorldPoint(point);
                                if (area != null)
                                {
                                    if (area.houses == null)
                                    {
                                        area.houses = new List<Point>();
                                    }
                                    // A house is stored as its world cell. Later queries turn it
                                    // into a House object through BuildingManager.GetHouse, which
                                    // may find none.
                                    area.houses.Add(point);
                                    houseCount++;
                                }
                            }
                        }
                    }
                    if (UnityEngine.Application.isEditor)
                    {
                        UnityEngine.Debug.Log("house count: " + houseCount.ToString());
                    }
                    stopWatch.Stop();

                    if (UnityEngine.Application.isEditor)
                    {
                        UnityEngine.Debug.Log("Areas populated in " + stopWatch.ElapsedMilliseconds.ToString());
                    }
                    // Cleared before returning, so RelinkAreas can resume as soon as the result
                    // reaches Populate.
                    populatingAreas = false;
                    return areas;
                }
                catch (System.OperationCanceledException)
                {
                    populatingAreas = false;
                    UnityEngine.Debug.Log("RunPopulate: operation cancelled.");
                    throw;
                }
                catch (System.Exception ex)
                {
                    populatingAreas = false;
                    UnityEngine.Debug.LogException(ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Only requests cancellation; it neither waits for the run to stop nor clears cts. Cancel
        /// on a source that has already been disposed throws ObjectDisposedException, and the catch
        /// logs such failures instead of passing them to the caller.
        /// </summary>
        public void StopPopulate()
        {
            try
            {
                if (cts != null)
                {
                    cts.Cancel();
                }
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }



        /// <summary>
        /// Tests whether the ground meeting point of the neighbour in one direction can be reached
        /// from this area's ground meeting point. It returns the neighbour's meeting point as the
        /// link target, with the path cost in the out parameter, or null with cost 0. A step past
        /// the left or right edge wraps around; a step above or below the grid finds no area.
        /// </summary>
        private Point FindLinkGround(Area area, AreaPoint direction, out float cost)
        {
            cost = 0f;
            if (area.groundMeeting == null)
            {
                return null;
            }

            Area shiftedArea = GetAreaByAreaPoint(area.areaPoint + direction);

            if (shiftedArea == null)
            {
                return null;
            }

            if (shiftedArea.groundMeeting == null)
            {
                return null;
            }
            // A Pathfinder run with ground movement between the two meeting points; its last
            // argument is 1024.
            Pathfinder flood = new Pathfinder(area.groundMeeting, shiftedArea.groundMeeting, UnitBlueprint.MovementType.ground, false, 1024);
            // Only a path of more than one point counts as a link. The cost is the pathfinder's
            // accumulated cost at the target cell.
            if (flood.path.Count > 1)
            {

                cost = flood.costSoFar[shiftedArea.groundMeeting];
                return shiftedArea.groundMeeting;
            }
            return null;
        }

        /// <summary>
        /// For each direction, walks the petal offsets nearest first and links to the first area
        /// whose water meeting point a water Pathfinder (last argument 512) reaches. The break
        /// moves on to the next direction after the first success, so each direction gets at most
        /// one link per call. Returns true if any direction was linked.
        /// </summary>
        private bool FindWaterLinks(Area area)
        {
            if (area.waterMeeting == null)
            {
                return false;
            }
            bool linkedWater = false;
            // An area without a water meeting point was rejected above, so every search here
            // starts from a real point.
            for (int d = 0; d < 8; d++)
            {
                for (int a = 0; a < petals[d].Count; a++)
                {

                    // The petal offset is added to this area's coordinate, so for d = 0 the areas
                    // tried are one to four columns away. Off-grid rows give null and are skipped.
                    Area shiftedArea = GetAreaByAreaPoint(area.areaPoint + petals[d][a]);
                    if (shiftedArea != null)
                    {
                        if (shiftedArea.waterMeeting == null)
                        {
                            continue;
                        }
                        Pathfinder flood = new Pathfinder(area.waterMeeting, shiftedArea.waterMeeting, UnitBlueprint.MovementType.water, false, 512);

                        if (flood.path.Count > 1)
                        {

                            area.waterLinks[d] = shiftedArea.waterMeeting;
                            area.waterLinkCosts[d] = flood.costSoFar[shiftedArea.waterMeeting];
                            linkedWater = true;
                            break;
                        }
                    }
                }
            }
            return linkedWater;
        }

        /// <summary>
        /// Chooses the cell around the area centre with the most free room for the given movement.
        /// Candidates come from Onions.onions[0] to [5], offset from the centre. A candidate from
        /// set i may grow boxes up to a limit of 7 − i, from 7 for set 0 down to 2 for set 5. Each
        /// candidate with a positive score is queued at 1000 − score, so the largest free count is
        /// dequeued first. Returns null when no candidate has any free cell.
        /// </summary>
        public Point FindMeetingPoint(Area area, UnitBlueprint.MovementType movement)
        {
            SimplePriorityQueue<Point> queue = new SimplePriorityQueue<Point>();
            // The centre is the cell at half an area into the area. With areaSize 16, area (2,3)
            // has its centre at (40,56).
            Point areaCenter = new Point((area.areaPoint.x * Area.areaSize) + Area.areaSize / 2, (area.areaPoint.y * Area.areaSize) + Area.areaSize / 2);
            for (int i = 0; i < 6; i++)
            {
                for (int one = 0; one < Onions.onions[i].Length; one++)
                {
                    Point boxPoint = new Point(areaCenter.x + Onions.onions[i][one].x, areaCenter.y + Onions.onions[i][one].y);
                    int freePoints = FreeAreaAround(boxPoint, 7 - i, movement);
                    if (freePoints > 0)
                    {
                        // FreeAreaAround can return at most 13 × 13 = 169 cells, for a box limit
                        // of 7, so priorities stay between 831 and 999 and never go negative.
                        queue.Enqueue(boxPoint, 1000f - freePoints);
                    }
                }
            }

            if (queue.Count == 0)
            {
                return null;
            }
            return queue.Dequeue();
        }

        /// <summary>
        /// Grows square boxes of half-width 0, 1, … up to boxSize − 1 around the point, counting
        /// the cells where the movement type can move. It stops after the first box that contains a
        /// blocked cell and returns the largest count seen. Example: centre free gives 1; the 3×3
        /// box all free gives 9; the 5×5 box with 2 blocked cells gives 23 and stops, so the result
        /// is 23. A blocked centre gives 0.
        /// </summary>
        private int FreeAreaAround(Point point, int boxSize, UnitBlueprint.MovementType movement)
        {
            int bestCount = 0;
            for (int i = 0; i < boxSize; i++)
            {
                int freeCount = 0;
                bool hitWall = false;
                for (int x = point.x - i; x <= point.x + i; x++)
                {
                    for (int y = point.y - i; y <= point.y + i; y++)
                    {
                        if (UnitManager.instance.CanMoveOver(movement, new Point(x, y)))
                        {
                            freeCount += 1;
                        }
                        else
                        {
                            hitWall = true;
                        }
                    }
                }
                if (freeCount > bestCount)
                {
                    bestCount = freeCount;
                }
                // The box that hit a wall still counts toward bestCount before the loop stops, so
                // partly blocked boxes can win when they hold more free cells.
                if (hitWall)
                {
                    break;
                }
            }
            return bestCount;
        }

        /// <summary>
        /// Searches square rings of growing size around the area centre and returns the first cell
        /// where ground movement is possible, or null. Within a ring it checks the top edge, then
        /// the bottom edge, then the left and right columns without their corners. Ring size runs
        /// up to areaSize / 2 − 1. At size 0 the top and bottom loops both test the centre, and the
        /// side loops are empty.
        /// </summary>
        public Point FindGroundMeetingPointsOld(Area area)
        {
            for (int size = 0; size < (Area.areaSize / 2); size++)
            {
                for (int x = -size; x <= size; x++)
                {
                    //top
                    Point p = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + x, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + size);
                    if (MeetingPoint(p, UnitBlueprint.MovementType.ground))
                    {
                        return p;
                    }

                }
                for (int x = -size; x <= size; x++)
                {
                    //bottom
                    Point p = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + x, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 - size);
                    if (MeetingPoint(p, UnitBlueprint.MovementType.ground))
                    {
                        return p;
                    }
                }
                // The side loops run y from −size + 1 to size − 1 because the corners were already
                // covered by the top and bottom edges. At size 1 each side loop tests only y = 0.
                for (int y = -size + 1; y < size; y++)
                {
                    //left
                    Point p = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 - size, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + y);
                    if (MeetingPoint(p, UnitBlueprint.MovementType.ground))
                    {
                        return p;
                    }
                }
                for (int y = -size + 1; y < size; y++)
                {
                    //right
                    Point p = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + size, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + y);
                    if (MeetingPoint(p, UnitBlueprint.MovementType.ground))
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the same rings as FindGroundMeetingPointsOld, but for water, and stores a
        /// passable water cell from the smallest ring that has one. waterMeeting is reset to null
        /// first, so an area with no water cell within areaSize / 2 − 1 of its centre ends with no
        /// water meeting point.
        /// </summary>
        private void FindWaterMeetingPoints(Area area)
        {
            area.waterMeeting = null;
            for (int size = 0; size < (Area.areaSize / 2); size++)
            {
                for (int x = -size; x <= size; x++)
                {
                    //top
                    Point p = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + x, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + size);
                    if (MeetingPoint(p, UnitBlueprint.MovementType.water))
                    {
                        area.waterMeeting = p;
                    }
                    if (area.waterMeeting != null)
                        break;
                }
                for (int x = -size; x <= size; x++)
                {
                    //bottom
                    Point p = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + x, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 - size);
                    if (MeetingPoint(p, UnitBlueprint.MovementType.water))
                    {
                        area.waterMeeting = p;
                    }
                    if (area.waterMeeting != null)
                        break;
                }
                for (int y = -size + 1; y < size; y++)
                {
                    //left
                    Point p = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 - size, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + y);
                    if (MeetingPoint(p, UnitBlueprint.MovementType.water))
                    {
                        area.waterMeeting = p;
                    }
                    if (area.waterMeeting != null)
                        break;
                }
                for (int y = -size + 1; y < size; y++)
                {
                    //right
                    Point p = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + size, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + y);
                    if (MeetingPoint(p, UnitBlueprint.MovementType.water))
                    {
                        area.waterMeeting = p;
                    }
                    if (area.waterMeeting != null)
                        break;
                }
                // Once any edge of the current ring has set a point, the ring loop stops, so
                // larger rings are never searched.
                if (area.waterMeeting != null)
                    break;
            }
        }

        /// <summary>
        /// A cell is usable as a meeting point exactly when UnitManager reports the movement type
        /// can cross it.
        /// </summary>
        private bool MeetingPoint(Point point, UnitBlueprint.MovementType movementType)
        {
            return UnitManager.instance.CanMoveOver(movementType, point);
        }

        /// <summary>
        /// Converts an area coordinate to its Area. The column wraps once around the map width:
        /// with 32 columns, −1 becomes 31 and 32 becomes 0. Rows are not wrapped.
        /// </summary>
        public Area GetAreaByAreaPoint(AreaPoint areaPoint)
        {
            int x = areaPoint.x;
            if (x < 0)
            {
                x = areasWidth + x;
            }
            if (x >= areasWidth)
            {
                x -= areasWidth;
            }
            // y is not wrapped. A negative row gives a negative index, and a row at or past
            // areasHeight an index at or past areas.Length, so both return null. That null is why
            // every caller checks the result.
            int index = Mathf.Min(areaPoint.y, areasHeight) * areasWidth + x;
            if (areas.Length <= index)
                return null;
            if (index < 0)
                return null;
            return areas[index];
        }

        public Area GetAreaFromWorldPoint(Point point)
        {
            // Rounded down, so world x from -areaSize to -1 lands in column -1, which then wraps,
            // and y above the map gives no area. With areaSize 16, x = -5 gives column -1 and
            // x = -20 gives column -2.
            int x = Mathf.FloorToInt((float)point.x / Area.areaSize);
            int y = Mathf.FloorToInt((float)point.y / Area.areaSize);
            return GetAreaByAreaPoint(new AreaPoint(x, y));
        }

        /// <summary>
        /// Adds the building to the area containing its cell and marks that area active.
        /// Under-construction buildings are also added to constructionSites, once only. The
        /// buildings list itself is not checked for duplicates, so each building must be registered
        /// once. The area found from building.point is used without a null check.
        /// </summary>
        public void RegisterBuilding(Building building)
        {
            Area area = GetAreaFromWorldPoint(building.point);
            if (area.buildings == null)
            {
                area.buildings = new List<Building>();
            }
            area.buildings.Add(building);
            if (building.status == Building.Status.underConstruction)
            {
                if (area.constructionSites == null)
                {
                    area.constructionSites = new List<Building>();
                }
                if (!area.constructionSites.Contains(building))
                    area.constructionSites.Add(building);
            }
            // Registering a building always activates its area; unlike units, no building type is
            // exempt.
            if (!activeAreas.ContainsKey(area.areaPoint))
            {
                activeAreas.Add(area.areaPoint, area);
            }
        }

        /// <summary>
        /// Removes the building from the area its current point maps to, so the point must not have
        /// changed since registration. When the area's buildings list was never created, it only
        /// logs. The area leaves activeAreas only when it has no buildings and no units left.
        /// </summary>
        public void UnRegisterBuilding(Building building)
        {
            Area area = GetAreaFromWorldPoint(building.point);
            if (area.buildings == null)
            {
                UnityEngine.Debug.Log("Unregistered building error");
                return;
            }
            area.buildings.Remove(building);
            if (area.buildings.Count == 0)
            {
                if (area.units == null || area.units.Count == 0)
                {
                    activeAreas.Remove(area.areaPoint);
                }
            }
            // constructionSites is cleaned up even when the building has already finished
            // construction, since the entry may still be there.
            if (area.constructionSites != null && area.constructionSites.Contains(building))
            {
                area.constructionSites.Remove(building);
            }
        }

        /// <summary>
        /// Enemies are tracked by cell, both in the area's list and in sim.safeListEnemies. They
        /// never activate an area. Duplicate points are allowed, and each unregister removes one
        /// occurrence.
        /// </summary>
        public void RegisterEnemy(Point point)
        {
            Area area = GetAreaFromWorldPoint(point);
            if (area.enemies == null)
            {
                area.enemies = new List<Point>();
            }
            area.enemies.Add(point);
            sim.safeListEnemies.Add(point);
        }

        /// <summary>
        /// Besides removing one occurrence from the area and the safe list, it hands the point to
        /// the enemy spawner's toRemove list. Nothing is removed when the area never had an enemy
        /// list.
        /// </summary>
        public void UnRegisterEnemy(Point point)
        {
            Area area = GetAreaFromWorldPoint(point);
            if (area.enemies == null)
            {
                UnityEngine.Debug.Log("Unregistered enemy error");
                return;
            }
            area.enemies.Remove(point);
            Ground.instance.enemySpawner.toRemove.Add(point);
            sim.safeListEnemies.Remove(point);
        }

        /// <summary>
        /// Same bookkeeping as RegisterEnemy, but for hives and sim.safeListHive.
        /// </summary>
        public void RegisterHive(Point point)
        {
            Area area = GetAreaFromWorldPoint(point);
            if (area.hives == null)
            {
                area.hives = new List<Point>();
            }
            area.hives.Add(point);
            sim.safeListHive.Add(point);
        }

        /// <summary>
        /// Mirrors UnRegisterEnemy for hives, queuing the point in the spawner's toRemoveHive list.
        /// </summary>
        public void UnRegisterHive(Point point)
        {
            Area area = GetAreaFromWorldPoint(point);
            if (area.hives == null)
            {
                UnityEngine.Debug.Log("Unregistered hive error");
                return;
            }
            area.hives.Remove(point);
            Ground.instance.enemySpawner.toRemoveHive.Add(point);
            sim.safeListHive.Remove(point);
        }

        /// <summary>
        /// Moves a unit between area lists. oldArea is null on first registration; otherwise the
        /// unit is removed from that area, and a log line is written if it was not there. The unit
        /// is then added to the area of its current point, without a duplicate check, and
        /// ActivateArea decides whether that area becomes active.
        /// </summary>
        public void RegisterUnit(Unit unit, AreaPoint oldArea)
        {
            if (oldArea != null)
            {
                // The old area is taken by coordinate, not from the unit's point, because the unit
                // has already moved when this is called.
                Area old = GetAreaByAreaPoint(oldArea);
                if (old.units == null || !old.units.Contains(unit))
                {
                    UnityEngine.Debug.Log("Register unit error");
                }
                else
                {
                    old.units.Remove(unit);
                }
            }
            Area area = GetAreaFromWorldPoint(unit.point);
            if (area.units == null)
            {
                area.units = new List<Unit>();
            }
            area.units.Add(unit);
            ActivateArea(unit, area);
        }

        /// <summary>
        /// Only units on foot or driving themselves activate an area. Rockets, space shuttles and
        /// units riding in a vehicle are still listed in the area but leave activeAreas unchanged.
        /// </summary>
        private void ActivateArea(Unit unit, Area areaNew)
        {
            if (unit.type == Unit.Type.rocket)
            {
                return;
            }
            if (unit.type == Unit.Type.spaceShuttle)
            {
                return;
            }
            if (unit.inVehicle != null)
            {
                return;
            }
            if (activeAreas.ContainsKey(areaNew.areaPoint))
            {
                return;
            }
            activeAreas.Add(areaNew.areaPoint, areaNew);
        }

        /// <summary>
        /// Removes the unit from the area of its current point and queues it in the unit spawner's
        /// toRemove list. The area is deactivated once it has neither units nor buildings.
        /// </summary>
        public void UnRegisterUnit(Unit unit)
        {
            Area area = GetAreaFromWorldPoint(unit.point);
            if (area.units == null)
            {
                UnityEngine.Debug.Log("Unregistered unit error");
                return;
            }
            area.units.Remove(unit);
            Ground.instance.unitSpawner.toRemove.Add(unit);
            if (area.units.Count == 0)
            {
                if (area.buildings == null || area.buildings.Count == 0)
                {
                    activeAreas.Remove(area.areaPoint);
                }
            }
        }

        /// <summary>
        /// Returns the nearest building of one type and status within maxRange, or null. The loops
        /// take one sample point every areaSize cells from maxRange + areaSize before fromPoint to
        /// maxRange + areaSize after it, so each area overlapping the range square is visited, plus
        /// one more on each side. With fromPoint.x = 50, maxRange 10 and areaSize 16, the samples
        /// 24, 40, 56 and 72 give columns 1 to 4.
        /// </summary>
        public Building FindClosestBuilding(Point fromPoint, Building.Type type, Building.Status status, int maxRange)
        {
            SimplePriorityQueue<Building> queue = new SimplePriorityQueue<Building>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        for (int i = 0; i < area.buildings.Count; i++)
                        {
                            Building building = area.buildings[i];
                            if (building.type == type)
                            {
                                if (building.status == status)
                                {
                                    float dist = Point.Distance(fromPoint, building.point);
                                    // The range test uses true distance, but the queue priority is
                                    // the squared distance. Both give the same order, and the
                                    // nearest building is dequeued first.
                                    if (dist <= maxRange)
                                    {
                                        queue.Enqueue(building, Point.SquareDist(fromPoint, building.point));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Same search as the typed overload, but any building type with the given status
        /// qualifies.
        /// </summary>
        public Building FindClosestBuilding(Point fromPoint, Building.Status status, int maxRange)
        {
            SimplePriorityQueue<Building> queue = new SimplePriorityQueue<Building>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        for (int i = 0; i < area.buildings.Count; i++)
                        {
                            Building building = area.buildings[i];

                            if (building.status == status)
                            {
                                float dist = Point.Distance(fromPoint, building.point);
                                if (dist <= maxRange)
                                {
                                    queue.Enqueue(building, Point.SquareDist(fromPoint, building.point));
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }
        /// <summary>
        /// Returns every building of the given type and status within maxRange, in no particular
        /// order. It also checks sim.buildingsToAdd, so buildings placed but not yet registered in
        /// an area are included.
        /// </summary>
        public Building[] GetBuildings(Point aroundPoint, Building.Type type, int maxRange, Building.Status status)
        {
            List<Building> buildings = new List<Building>();

            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        for (int i = 0; i < area.buildings.Count; i++)
                        {
                            Building building = area.buildings[i];
                            if (building.type == type)
                            {
                                if (building.status == status)
                                {
                                    float dist = Point.Distance(aroundPoint, building.point);
                                    if (dist <= maxRange)
                                    {
                                        buildings.Add(building);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < SimManager.instance.sim.buildingsToAdd.Count; i++)
            {
                Building building = SimManager.instance.sim.buildingsToAdd[i];
                if (building.type == type)
                {
                    if (building.status == status)
                    {
                        float dist = Point.Distance(aroundPoint, building.point);
                        if (dist <= maxRange)
                        {
                            buildings.Add(building);
                        }
                    }
                }
            }
            return buildings.ToArray();
        }
        /// <summary>
        /// Same as the overload above without the status filter: every building of the type within
        /// range, registered or still pending in buildingsToAdd.
        /// </summary>
        public Building[] GetBuildings(Point aroundPoint, Building.Type type, int maxRange)
        {
            List<Building> buildings = new List<Building>();

            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        for (int i = 0; i < area.buildings.Count; i++)
                        {
                            Building building = area.buildings[i];
                            if (building.type == type)
                            {
                                float dist = Point.Distance(aroundPoint, building.point);
                                if (dist <= maxRange)
                                {
                                    buildings.Add(building);
                                }
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < SimManager.instance.sim.buildingsToAdd.Count; i++)
            {
                Building building = SimManager.instance.sim.buildingsToAdd[i];
                if (building.type == type)
                {
                    float dist = Point.Distance(aroundPoint, building.point);
                    if (dist <= maxRange)
                    {
                        buildings.Add(building);
                    }
                }
            }
            return buildings.ToArray();
        }
        /// <summary>
        /// Returns every registered building within maxRange, whatever its type or status. The
        /// priority queue is filled with distances but is never dequeued; the result is read with
        /// ToArray. Pending buildings are not included here.
        /// </summary>
        public Building[] GetBuildings(Point aroundPoint, int maxRange)
        {
            SimplePriorityQueue<Building> buildings = new SimplePriorityQueue<Building>();

            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        for (int i = 0; i < area.buildings.Count; i++)
                        {
                            Building building = area.buildings[i];
                            float dist = Point.Distance(aroundPoint, building.point);
                            if (dist <= maxRange)
                            {
                                buildings.Enqueue(building, dist);
                            }
                        }
                    }
                }
            }
            return buildings.ToArray();
        }

        /// <summary>
        /// Collects buildings whose blueprint has functionResourceCollector within maxRange and
        /// returns them cast to StorageBuilding.
        /// </summary>
        public StorageBuilding[] GetSuppliers(Point aroundPoint, int maxRange)
        {
            List<StorageBuilding> buildings = new List<StorageBuilding>();

            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        for (int i = 0; i < area.buildings.Count; i++)
                        {
                            Building building = area.buildings[i];
                            if (building.GetBlueprint().functionResourceCollector)
                            {
                                float dist = Point.Distance(aroundPoint, building.point);
                                if (dist <= maxRange)
                                {
                                    buildings.Add(building as StorageBuilding);
                                }
                            }
                        }
                    }
                }
            }
            return buildings.ToArray();
        }

        /// <summary>
        /// Finds logistics buildings within maxRange whose storage matches the given blueprint. At
        /// least one side's storageType must not be none, and the two may not both be onlyOutside.
        /// Then there must be some material index allowed by aroundBuilding's defaults that the
        /// candidate's storage has enabled. A blueprint of none with a candidate of onlyOutside
        /// passes both type tests; none with none fails.
        /// </summary>
        public StorageBuilding[] GetConstructionMarks(BuildingBlueprint aroundBuilding, Point aroundPoint, int maxRange)
        {
            List<StorageBuilding> buildings = new List<StorageBuilding>();

            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        for (int i = 0; i < area.buildings.Count; i++)
                        {
                            Building building = area.buildings[i];
                            BuildingBlueprint blueprint = building.GetBlueprint();
                            if (blueprint.functionLogistics)
                            {
                                float dist = Point.Distance(aroundPoint, building.point);
                                if (dist <= maxRange)
                                {
                                    StorageBuilding sb = building as StorageBuilding;
                                    if (aroundBuilding.storageType != BuildingBlueprint.StorageType.none ||
                                        blueprint.storageType != BuildingBlueprint.StorageType.none)
                                    {
                                        if (aroundBuilding.storageType != BuildingBlueprint.StorageType.onlyOutside ||
                                            blueprint.storageType != BuildingBlueprint.StorageType.onlyOutside)
                                        {
                                            // Stops at the first material both sides accept, so
                                            // each building is added at most once.
                                            for (int j = 0; j < aroundBuilding.storageDefaultValues.Length; j++)
                                            {
                                                if (aroundBuilding.storageDefaultValues[j].allowed)
                                                {
                                                    if (sb.storage.enabled[j])
                                                    {
                                                        buildings.Add(sb);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return buildings.ToArray();
        }

        /// <summary>
        /// Picks the construction or repair job with the lowest ConstructionWeight within maxRange.
        /// Destroyed buildings are skipped. Walls are skipped when an enemy stands on their cell,
        /// other buildings when an enemy is within 5 cells. Unfinished sites that are not yet
        /// passed, and damaged finished buildings, are then judged by the branches below.
        /// </summary>
        public Building FindConstructionSite(Point around, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<Building, int> queue = new SimplePriorityQueue<Building, int>();

            for (int x = (around.x - maxRange - Area.areaSize); x <= (around.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (around.y - maxRange - Area.areaSize); y <= (around.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int i = 0; i < area.buildings.Count; i++)
                            {
                                Building building = area.buildings[i];
                                if (building.status != Building.Status.destroyed)
                                {
                                    if (building.GetBlueprint().functionWall)
                                    {
                                        if (SimManager.instance.sim.horde.EnemyPresent(building.point))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (SimManager.instance.sim.horde.EnemyPresentAround(building.point, 5))
                                        {
                                            continue;
                                        }
                                    }
                                    if (building.status == Building.Status.underConstruction)
                                    {
                                        // The range test is strict here, so a site at exactly
                                        // maxRange is not offered.
                                        if (Point.Distance(around, building.point) < maxRange)
                                        {
                                            if (!building.constructionSite.passed)
                                            {
                                                // A site at exactly 1 health is judged by its
                                                // materials. Any other health goes to the else
                                                // branch, where it is offered only while nobody is
                                                // constructing it.
                                                if (building.Health() == 1f)
                                                {
                                                    // A fully supplied site with no constructors is
                                                    // offered at once; continue keeps the labelled
                                                    // enqueue below from queuing it a second time.
                                                    if (building.constructionSite.AllMatsDelivered())
                                                    {
                                                        if (building.constructors == null || building.constructors.Count == 0)
                                                        {
                                                            queue.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                            continue;
                                                        }
                                                    }
                                                    // The site is skipped unless at least one required
                                                    // material that is still short has some supply
                                                    // nearby. forceConstructingMatCount sums the
                                                    // delivered-or-coming amounts of the materials
                                                    // checked before the loop breaks.
                                                    int[] delivererCounts = ConstrMatCountsInArea(around, building);
                                                    bool allCarriersNeeded = true;
                                                    int forceConstructingMatCount = 0;
                                                    for (int j = 0; j < delivererCounts.Length; j++)
                                                    {
                                                        if (building.GetBlueprint().ConstructionMaterials(building.point)[j] > 0)
                                                        {
                                                            int matFutureCount = building.constructionSite.DeliveredOrComingMat(j);
                                                            forceConstructingMatCount += matFutureCount;
                                                            if (matFutureCount < building.GetBlueprint().ConstructionMaterials(building.point)[j])
                                                            {
                                                                if (delivererCounts[j] > 0)
                                                                {
                                                                    allCarriersNeeded = false;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (allCarriersNeeded)
                                                    {
                                                        continue;
                                                    }

                                                    // The site is offered when its constructors together
                                                    // can carry less than the materials still
                                                    // unaccounted for. Example: 15 materials are needed
                                                    // and 4 are delivered or coming, so 11 remain; a
                                                    // capacity of 5 gets queued, a capacity of 12 is
                                                    // skipped.
                                                    if (building.ColectiveConstructorsCapacity() < building.GetBlueprint().AmountOfConstructionMats(building.point) - forceConstructingMatCount)
                                                    {
                                                        goto enqueue;
                                                    }
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (building.constructors != null && building.constructors.Count > 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                enqueue:
                                                queue.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A finished building is offered for repair when its
                                        // health is below its blueprint hitpoints and it lies
                                        // strictly within maxRange.
                                        if (building.Health() < building.GetBlueprint().hitpoints)
                                        {
                                            if (Point.Distance(around, building.point) < maxRange)
                                            {
                                                int weight = ConstructionWeight(around, building, maxRange);
                                                // Barbed wire in an area with more than 200 enemies
                                                // is not offered at all; otherwise its weight gets
                                                // +50. Non-wall buildings get +50 only in such
                                                // crowded areas, and walls get no extra weight.
                                                if (building.type == Building.Type.barbedWire)
                                                {
                                                    Area ar = SimManager.instance.sim.areas.GetAreaFromWorldPoint(building.point);
                                                    if (ar != null && ar.EnemyTotalCount() > 200)
                                                    {
                                                        continue;
                                                    }
                                                    weight += 50;
                                                }
                                                else if(!building.GetBlueprint().functionWall)
                                                {
                                                    Area ar = SimManager.instance.sim.areas.GetAreaFromWorldPoint(building.point);
                                                    if (ar != null && ar.EnemyTotalCount() > 200)
                                                    {
                                                        weight += 50;
                                                    }
                                                }
                                                queue.Enqueue(building, weight);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Counts the under-construction sites of one type strictly within maxRange that have no
        /// enemy on their cell. A site at 1 health counts only while materials are still missing. A
        /// site at any other health counts only while nobody is constructing it.
        /// </summary>
        public int ConstructionSites(Point around, int maxRange, Building.Type buildingType)
        {
            int sites = 0;

            for (int x = (around.x - maxRange - Area.areaSize); x <= (around.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (around.y - maxRange - Area.areaSize); y <= (around.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int i = 0; i < area.buildings.Count; i++)
                            {
                                Building building = area.buildings[i];
                                if (building.status != Building.Status.destroyed)
                                {
                                    if (building.type == buildingType)
                                    {
                                        if (!SimManager.instance.sim.horde.EnemyPresent(building.point))
                                        {
                                            if (building.status == Building.Status.underConstruction)
                                            {
                                                if (Point.Distance(around, building.point) < maxRange)
                                                {
                                                    if (building.Health() == 1f)
                                                    {
                                                        if (!building.constructionSite.AllMatsDelivered())
                                                        {
                                                            goto enqueue;
                                                        }
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        if (building.constructors != null && building.constructors.Count > 0)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                enqueue:
                                                    sites += 1;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return sites;
        }

        /// <summary>
        /// Type-filtered variant of FindConstructionSite. Here every building type is skipped only
        /// when an enemy is on its own cell, and damaged finished buildings are weighted without
        /// any enemy-count penalty. A site at 1 health goes straight to the queue when forUnit
        /// already carries material for it, so forUnit must not be null.
        /// </summary>
        public Building FindConstructionSite(Point around, int maxRange, Unit forUnit, List<Building.Type> ofTypes)
        {
            SimplePriorityQueue<Building, int> queue = new SimplePriorityQueue<Building,int>();

            for (int x = (around.x - maxRange - Area.areaSize); x <= (around.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (around.y - maxRange - Area.areaSize); y <= (around.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int i = 0; i < area.buildings.Count; i++)
                            {
                                Building building = area.buildings[i];
                                if (ofTypes.Contains(building.type))
                                {
                                    if (building.status != Building.Status.destroyed)
                                    {
                                        if (!SimManager.instance.sim.horde.EnemyPresent(building.point))
                                        {
                                            if (building.status == Building.Status.underConstruction)
                                            {
                                                if (Point.Distance(around, building.point) < maxRange)
                                                {
                                                    if (!building.constructionSite.passed)
                                                    {
                                                        if (building.Health() == 1f)
                                                        {
                                                            if (building.constructionSite.AllMatsDelivered())
                                                            {
                                                                if (building.constructors == null || building.constructors.Count == 0)
                                                                {
                                                                    queue.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                                    continue;
                                                                }
                                                            }
                                                            // This check comes before the material-count scan,
                                                            // so a unit that already carries materials skips the
                                                            // scan entirely.
                                                            if (forUnit.mats.ContainsMatForConstruction(building))
                                                            {
                                                                goto enqueue;
                                                            }
                                                            int[] delivererCounts = ConstrMatCountsInArea(around, building);
                                                            bool allCarriersNeeded = true;
                                                            int forceConstructingMatCount = 0;
                                                            for (int j = 0; j < delivererCounts.Length; j++)
                                                            {
                                                                if (building.GetBlueprint().ConstructionMaterials(building.point)[j] > 0)
                                                                {
                                                                    int matFutureCount = building.constructionSite.DeliveredOrComingMat(j);
                                                                    forceConstructingMatCount += matFutureCount;
                                                                    if (matFutureCount < building.GetBlueprint().ConstructionMaterials(building.point)[j])
                                                                    {
                                                                        if (delivererCounts[j] > 0)
                                                                        {
                                                                            allCarriersNeeded = false;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            if (allCarriersNeeded)
                                                            {
                                                                continue;
                                                            }

                                                            if (building.ColectiveConstructorsCapacity() < building.GetBlueprint().AmountOfConstructionMats(building.point) - forceConstructingMatCount)
                                                            {
                                                                goto enqueue;
                                                            }
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            if (building.constructors != null && building.constructors.Count > 0)
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                    enqueue:
                                                        queue.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (building.Health() < building.GetBlueprint().hitpoints)
                                                {
                                                    if (Point.Distance(around, building.point) < maxRange)
                                                    {
                                                        queue.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Lower weights win. The weight is the squared distance, plus 10 per constructor, plus
        /// floor(5 × maxRange × health / hitpoints). Example: distance 10 gives 100, two
        /// constructors add 20, and 50 of 100 health with maxRange 20 adds 50, for a total of 170.
        /// </summary>
        private int ConstructionWeight(Point fromPoint, Building building, int maxRange)
        {
            int weight = Point.SquareDist(fromPoint, building.point);
            if (building.constructors != null)
            {
                weight += building.constructors.Count * 10;
            }
            float HPFactor = 5f * maxRange * (building.Health() / building.GetBlueprint().hitpoints);
            weight += Mathf.FloorToInt(HPFactor);
            return weight;
        }

        /// <summary>
        /// Returns the thirsty house with the lowest walking cost from the building, or null.
        /// Houses come from the area lists and are resolved through BuildingManager.GetHouse; cells
        /// without a House record are skipped. A house qualifies when its water is below
        /// ResourceNeed, the flood reaches it, and it lies within serviceReach in straight
        /// distance.
        /// </summary>
        public House FindThirstyHouse(Building building, Unit forUnit)
        {
            SimplePriorityQueue<House, float> queue = new SimplePriorityQueue<House, float>();

            int maxRange = building.GetBlueprint().serviceReach;
            // The flood is cached on the building and built only on first use, with serviceReach
            // and 1.5 times that value. RelinkAreas clears it for buildings in relinked areas, so
            // the next query rebuilds it.
            if (building.floodPF == null)
            {
                building.floodPF = new FloodUnitWalkPathfinder(building, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            }
            FloodUnitWalkPathfinder flood = building.floodPF;
            for (int x = (building.point.x - maxRange - Area.areaSize); x <= (building.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (building.point.y - maxRange - Area.areaSize); y <= (building.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int i = area.houses.Count - 1; i >= 0; i--)
                            {
                                House house = BuildingManager.instance.GetHouse(area.houses[i]);
                                if (house != null)
                                {
                                    if (house.water < House.ResourceNeed())
                                    {
                                        if (flood.ContainsKey(house.point))
                                        {
                                            if (Point.Distance(building.point, house.point) <= maxRange)
                                            {
                                                float distUp = flood.CostSoFar(house.point);
                                                // When inhabitants[1] is not −1, the house's cost
                                                // gets 5 added and it ranks behind an equally
                                                // distant house where that slot is −1.
                                                if (house.inhabitants[1] != -1)
                                                {
                                                    distUp += 5f;
                                                }
                                                queue.Enqueue(house, distUp);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Same search as FindThirstyHouse, but for food. It only considers houses whose
        /// inhabitants[1] is above −1 and adds 5 to the cost when inhabitants[2] is not −1.
        /// </summary>
        public House FindHungryHouse(Building building, Unit forUnit)
        {
            SimplePriorityQueue<House, float> queue = new SimplePriorityQueue<House, float>();

            int maxRange = building.GetBlueprint().serviceReach;
            if (building.floodPF == null)
            {
                building.floodPF = new FloodUnitWalkPathfinder(building, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            }
            FloodUnitWalkPathfinder flood = building.floodPF;
            for (int x = (building.point.x - maxRange - Area.areaSize); x <= (building.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (building.point.y - maxRange - Area.areaSize); y <= (building.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int i = area.houses.Count - 1; i >= 0; i--)
                            {
                                House house = BuildingManager.instance.GetHouse(area.houses[i]);
                                if (house != null)
                                {
                                    if (house.inhabitants[1] > -1)
                                    {
                                        if (house.food < House.ResourceNeed())
                                        {
                                            if (flood.ContainsKey(house.point))
                                            {
                                                if (Point.Distance(building.point, house.point) <= maxRange)
                                                {
                                                    float distUp = flood.CostSoFar(house.point);
                                                    if (house.inhabitants[2] != -1)
                                                    {
                                                        distUp += 5f;
                                                    }
                                                    queue.Enqueue(house, distUp);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }


        /// <summary>
        /// Finds the house with liberation below 100 that has the lowest walking cost from the
        /// building. The first pass checks houses already in area lists and skips those with an
        /// enemy within 5 cells. The second pass walks the Onions offset sets 0 to serviceReach − 1
        /// around the building and creates a House record in simData.houses for every reachable
        /// city cell in range that lacks one. Cells from the second pass get no enemy check.
        /// </summary>
        public House FindRuinedHouse(Building building, Unit forUnit)
        {
            SimplePriorityQueue<House, float> queue = new SimplePriorityQueue<House, float>();
            int maxRange = building.GetBlueprint().serviceReach;
            if (building.floodPF == null)
            {
                building.floodPF = new FloodUnitWalkPathfinder(building, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            }
            FloodUnitWalkPathfinder flood = building.floodPF;
            for (int x = (building.point.x - maxRange - Area.areaSize); x <= (building.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (building.point.y - maxRange - Area.areaSize); y <= (building.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int i = area.houses.Count - 1; i >= 0; i--)
                            {
                                House house = BuildingManager.instance.GetHouse(area.houses[i]);
                                if (house != null)
                                {
                                    if (!SimManager.instance.sim.horde.EnemyPresentAround(house.point, 5))
                                    {
                                        if (house.liberation < 100f)
                                        {
                                            if (flood.ContainsKey(house.point))
                                            {
                                                if (Point.Distance(building.point, house.point) <= maxRange)
                                                {
                                                    queue.Enqueue(house, flood.CostSoFar(house.point));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Onions.onions is indexed up to serviceReach − 1, so it must hold at least that many
            // offset sets.
            for (int range = 0; range < maxRange; range++)
            {
                for (int i = 0; i < Onions.onions[range].Length; i++)
                {
                    Point housePoint = building.point + Onions.onions[range][i];
                    Biome biome = Grid.instance.GetBiome(housePoint);
                    if (biome != null && biome.type == Biome.BiomeType.city)
                    {
                        if (flood.ContainsKey(housePoint) && Point.Distance(building.point, housePoint) <= maxRange)
                        {
                            if (!SimManager.instance.sim.simData.houses.ContainsKey(housePoint))
                            {
                                SimManager.instance.sim.simData.houses.Add(housePoint, new House(housePoint));
                            }
                            // The record was added just above if it was missing, so GetHouse is
                            // expected to find it here.
                            House house = BuildingManager.instance.GetHouse(housePoint);
                            if (house.liberation < 100f)
                            {
                                queue.Enqueue(house, flood.CostSoFar(house.point));
                            }
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Returns the reachable house within maxRange with no positive ragProduction and the
        /// lowest walking cost. A flood already cached on the building is reused as it is, whatever
        /// range it was first built with.
        /// </summary>
        public House FindHouseWithRag(Building building, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<House, float> queue = new SimplePriorityQueue<House, float>();

            if (building.floodPF == null)
            {
                building.floodPF = new FloodUnitWalkPathfinder(building, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            }
            FloodUnitWalkPathfinder flood = building.floodPF;
            for (int x = (building.point.x - maxRange - Area.areaSize); x <= (building.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (building.point.y - maxRange - Area.areaSize); y <= (building.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int i = area.houses.Count - 1; i >= 0; i--)
                            {
                                Point housePoint = area.houses[i];
                                House house = BuildingManager.instance.GetHouse(housePoint);
                                if (house != null)
                                {
                                    if (house.ragProduction <= 0)
                                    {
                                        if (flood.ContainsKey(house.point))
                                        {
                                            if (Point.Distance(building.point, house.point) <= maxRange)
                                            {
                                                queue.Enqueue(house, flood.CostSoFar(house.point));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Counts the house cells in the scanned areas that a fresh ground flood from the point
        /// reaches. There is no separate straight-distance test; the flood's limits decide.
        /// </summary>
        public int NumOfHouses(Point point, int maxRange)
        {
            int houseCount = 0;
            FloodUnitWalkPathfinder flood = new FloodUnitWalkPathfinder(point, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            for (int x = (point.x - maxRange - Area.areaSize); x <= (point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (point.y - maxRange - Area.areaSize); y <= (point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int i = area.houses.Count - 1; i >= 0; i--)
                            {
                                Point housePoint = area.houses[i];
                                if (!flood.ContainsKey(housePoint))
                                {
                                    continue;
                                }
                                houseCount++;
                            }
                        }
                    }
                }
            }
            return houseCount;
        }

        /// <summary>
        /// Finds the storage building with the lowest walking cost that has some of the material
        /// available and is alive, reachable, and within maxRange in straight distance. It returns
        /// true with that building in storage, or false with storage null. A new flood is built on
        /// every call, using maxRange for both limits.
        /// </summary>
        public bool LookForResourceInBuildings(Point aroundPoint, int maxRange, Mats.Type matType, out StorageBuilding storage)
        {
            storage = null;

            SimplePriorityQueue<StorageBuilding, float> queue = new SimplePriorityQueue<StorageBuilding, float>();
            FloodUnitWalkPathfinder flood = new FloodUnitWalkPathfinder(aroundPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        foreach (Building building in area.buildings)
                        {
                            if (building is StorageBuilding && building.Health() != 0f)
                            {
                                StorageBuilding holder = building as StorageBuilding;
                                if (holder.storage.NumOfMats(matType, MatContainer.MatAmountParam.available) > 0)
                                {
                                    if (flood.ContainsKey(holder.point))
                                    {
                                        if (Point.Distance(aroundPoint, holder.point) <= maxRange)
                                        {
                                            float dist = flood.CostSoFar(holder.point);
                                            queue.Enqueue(holder, dist);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                storage = queue.Dequeue();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same search, but from a building using its cached flood, and skipping storage buildings
        /// of excludeBuildingType. The source building itself is a candidate unless its own type is
        /// the excluded one.
        /// </summary>
        public bool LookForResourceInBuildings(Building building, int maxRange, Mats.Type matType, Building.Type excludeBuildingType, out StorageBuilding storage)
        {
            storage = null;

            SimplePriorityQueue<StorageBuilding, float> queue = new SimplePriorityQueue<StorageBuilding, float>();
            if (building.floodPF == null)
            {
                building.floodPF = new FloodUnitWalkPathfinder(building, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            }
            FloodUnitWalkPathfinder flood = building.floodPF;

            for (int x = (building.point.x - maxRange - Area.areaSize); x <= (building.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (building.point.y - maxRange - Area.areaSize); y <= (building.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        foreach (Building building2 in area.buildings)
                        {
                            if (building2 is StorageBuilding && building2.Health() != 0f)
                            {
                                if(building2.type == excludeBuildingType)
                                {
                                    continue;
                                }
                                StorageBuilding holder = building2 as StorageBuilding;
                                if (holder.storage.NumOfMats(matType, MatContainer.MatAmountParam.available) > 0)
                                {
                                    if (flood.ContainsKey(holder.point))
                                    {
                                        if (Point.Distance(building.point, holder.point) <= maxRange)
                                        {
                                            float dist = flood.CostSoFar(holder.point);
                                            queue.Enqueue(holder, dist);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                storage = queue.Dequeue();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Result of LookForMaterial: building is set for foundInBuilding, gather for foundGather,
        /// and both stay null for notFound.
        /// </summary>
        public struct MatFound
        {
            public FindResult findResult;
            public StorageBuilding building;
            public Point gather;
        }

        public enum FindResult
        {
            notFound,
            foundInBuilding,
            foundGather
        }

        /// <summary>
        /// Decides whether to fetch a material from a storage building or to gather it from the
        /// land. Building candidates are ranked by walking cost minus seize, where seize is a third
        /// of the stock clamped to the unit's carry capacity, so large stocks look nearer. A
        /// gatherable cell replaces the building only when its cost is strictly below the best
        /// building score. Example: cost 12 with 30 in stock and capacity 5 scores 12 − 5 = 7; a
        /// gather cell at cost 6 wins, at cost 7 it does not.
        /// </summary>
        public MatFound LookForMaterial(Point aroundPoint, int maxRange, Mats.Type matType, Unit forUnit)
        {
            float bestDist = 1000000;
            MatFound result = new MatFound();
            result.findResult = FindResult.notFound;
            result.building = null;
            result.gather = null;

            SimplePriorityQueue<StorageBuilding, float> queueBuildings = new SimplePriorityQueue<StorageBuilding, float>();

            FloodUnitWalkPathfinder flood = new FloodUnitWalkPathfinder(aroundPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building is StorageBuilding && building.Health()!=0f)
                                {
                                    StorageBuilding holder = building as StorageBuilding;
                                    int inStock = holder.storage.NumOfMats(matType, MatContainer.MatAmountParam.available);
                                    if (inStock > 0)
                                    {
                                        // Buildings are limited only by the flood; there is no
                                        // straight-distance test in this pass.
                                        if (flood.ContainsKey(holder.point))
                                        {
                                            float dist = flood.CostSoFar(holder.point);
                                            int seize = 0;
                                            if (forUnit != null)
                                            {
                                                seize = Mathf.Clamp(inStock / 3, 0, forUnit.mats.capacity);
                                            }
                                            if (dist - seize < bestDist)
                                            {
                                                bestDist = dist - seize;
                                            }
                                            queueBuildings.Enqueue(holder, dist - seize);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queueBuildings.Count > 0)
            {
                StorageBuilding closestStorage = queueBuildings.Dequeue();
                result.findResult = FindResult.foundInBuilding;
                result.building = closestStorage;
                result.gather = null;
            }

            if (MatManager.instance.blueprints[(int)matType].isGatherResource)
            {
                // The gather scan covers the square from maxRange before the point up to one cell
                // short of maxRange after it, cell by cell. It only considers cells whose biome
                // yields this material with a positive load.
                for (int x = aroundPoint.x - maxRange; x < aroundPoint.x + maxRange; x++)
                {
                    for (int y = aroundPoint.y - maxRange; y < aroundPoint.y + maxRange; y++)
                    {
                        Point point = new Point(x, y);
                        int load;
                        Biome biome = Grid.instance.GetBiome(point, out load);
                        if (biome != null && biome.resource == matType)
                        {
                            if (load > 0)
                            {
                                if (flood.ContainsKey(point))
                                {
                                    float dist = flood.CostSoFar(point);
                                    if (dist < bestDist)
                                    {
                                        bestDist = dist;
                                        result.findResult = FindResult.foundGather;
                                        result.gather = point;
                                        result.building = null;
                                    }
                                }
                                else
                                {
                                    // A resource cell the flood does not reach is scored by the
                                    // cost of the nearest reachable cell, but gather still records
                                    // the resource cell itself.
                                    Point acceptablePoint = flood.NearestAccesible(point);
                                    if (acceptablePoint != null && flood.ContainsKey(acceptablePoint))
                                    {
                                        float dist = flood.CostSoFar(acceptablePoint);
                                        if (dist < bestDist)
                                        {
                                            bestDist = dist;
                                            result.findResult = FindResult.foundGather;
                                            result.gather = point;
                                            result.building = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same two-stage choice as the point overload, but it floods from the building using its
        /// cached flood, built on first use with 1.5 × maxRange as second limit.
        /// </summary>
        public MatFound LookForMaterial(Building building, int maxRange, Mats.Type matType, Unit forUnit)
        {
            float bestDist = 1000000;
            MatFound result = new MatFound();
            result.findResult = FindResult.notFound;
            result.building = null;
            result.gather = null;

            SimplePriorityQueue<StorageBuilding, float> queueBuildings = new SimplePriorityQueue<StorageBuilding, float>();

            if (building.floodPF == null)
            {
                building.floodPF = new FloodUnitWalkPathfinder(building, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            }
            FloodUnitWalkPathfinder flood = building.floodPF;
            for (int x = (building.point.x - maxRange - Area.areaSize); x <= (building.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (building.point.y - maxRange - Area.areaSize); y <= (building.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building buildingB in area.buildings)
                            {
                                if (buildingB is StorageBuilding && buildingB.Health() != 0f)
                                {
                                    StorageBuilding holder = buildingB as StorageBuilding;
                                    int inStock = holder.storage.NumOfMats(matType, MatContainer.MatAmountParam.available);
                                    if (inStock > 0)
                                    {
                                        if (flood.ContainsKey(holder.point))
                                        {
                                            float dist = flood.CostSoFar(holder.point);
                                            int seize = 0;
                                            if (forUnit != null)
                                            {
                                                seize = Mathf.Clamp(inStock / 3, 0, forUnit.mats.capacity);
                                            }
                                            if (dist - seize < bestDist)
                                            {
                                                bestDist = dist - seize;
                                            }
                                            queueBuildings.Enqueue(holder, dist - seize);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queueBuildings.Count > 0)
            {
                StorageBuilding closestStorage = queueBuildings.Dequeue();
                result.findResult = FindResult.foundInBuilding;
                result.building = closestStorage;
                result.gather = null;
            }

            if (MatManager.instance.blueprints[(int)matType].isGatherResource)
            {
                for (int x = building.point.x - maxRange; x < building.point.x + maxRange; x++)
                {
                    for (int y = building.point.y - maxRange; y < building.point.y + maxRange; y++)
                    {
                        Point point = new Point(x, y);
                        int load;
                        Biome biome = Grid.instance.GetBiome(point, out load);
                        if (biome != null && biome.resource == matType)
                        {
                            if (load > 0)
                            {
                                if (flood.ContainsKey(point))
                                {
                                    float dist = flood.CostSoFar(point);
                                    if (dist < bestDist)
                                    {
                                        bestDist = dist;
                                        result.findResult = FindResult.foundGather;
                                        result.gather = point;
                                        result.building = null;
                                    }
                                }
                                else
                                {
                                    Point acceptablePoint = flood.NearestAccesible(point);
                                    if (acceptablePoint != null && flood.ContainsKey(acceptablePoint))
                                    {
                                        float dist = flood.CostSoFar(acceptablePoint);
                                        if (dist < bestDist)
                                        {
                                            bestDist = dist;
                                            result.findResult = FindResult.foundGather;
                                            result.gather = point;
                                            result.building = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds a unit that can bring ammo of the given type, scored in whole cells with a cutoff
        /// of 1000. Idle units that carry ready supplies, have no supplyAmmo scheduled, hold the
        /// ammo and are not mechs, gunboats or tanks score their floored distance. A storage
        /// building with workers and the ammo available puts forward one of its workers, and its
        /// score is the distance plus bestMatCount. Ties keep the candidate found first.
        /// </summary>
        public Unit LookForAmmo(Point aroundPoint, int maxRange, Mats.Type ammoType)
        {
            int bestDist = 1000;

            Unit bestUnit = null;

            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.Health() != 0f)
                                {
                                    if (unit.GetBlueprint().readySupplies.Count != 0 && unit.CurrentAction() == null)
                                    {
                                        if (!unit.ActionTypeScheduled(Action.Type.supplyAmmo))
                                        {
                                            if (unit.type != Unit.Type.mech && unit.type != Unit.Type.gunboat && unit.type != Unit.Type.tank)
                                            {
                                                if (unit.mats.NumOfMats(ammoType, MatContainer.MatAmountParam.stored) != 0)
                                                {
                                                    int dist = Mathf.FloorToInt(Point.Distance(aroundPoint, unit.point));
                                                    if (dist <= maxRange)
                                                    {
                                                        if (dist < bestDist)
                                                        {
                                                            bestDist = dist;
                                                            bestUnit = unit;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (area.buildings != null)
                        {
                            for (int i = area.buildings.Count - 1; i >= 0; i--)
                            {
                                if (area.buildings[i] is StorageBuilding)
                                {
                                    StorageBuilding hodler = area.buildings[i] as StorageBuilding;
                                    if (hodler.Health() != 0f)
                                    {
                                        // Only functionStorage buildings with workers count, and
                                        // the returned unit is that worker, not the building.
                                        if (hodler.workers.Count != 0 && hodler.GetBlueprint().functionStorage)
                                        {
                                            int seize = 0;
                                            if (hodler.storage.NumOfMats(ammoType, MatContainer.MatAmountParam.available) > 0)
                                            {
                                                seize = Mathf.FloorToInt(Point.Distance(aroundPoint, hodler.point));
                                                if (seize <= maxRange)
                                                {
                                                    int bestMatCount = 1000;
                                                    int matCount = 0;
                                                    int bestWorker = -1;
                                                    for (int j = 0; j < hodler.workers.Count; j++)
                                                    {
                                                        if (!hodler.workers[j].ActionTypeScheduled(Action.Type.supplyAmmo))
                                                        {
                                                            // Workers with water movement are never chosen. A
                                                            // worker is also passed over when it is already
                                                            // scheduled to supply ammo.
                                                            if (hodler.workers[j].GetBlueprint().movementType != UnitBlueprint.MovementType.water)
                                                            {
                                                                if (hodler.workers[j].CurrentAction() != null)
                                                                {
                                                                    matCount += 10;
                                                                }
                                                                if (matCount < bestMatCount)
                                                                {
                                                                    bestMatCount = matCount;
                                                                    bestWorker = j;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (bestWorker != -1)
                                                    {
                                                        if (seize + bestMatCount < bestDist)
                                                        {
                                                            bestDist = seize + bestMatCount;
                                                            bestUnit = hodler.workers[bestWorker];
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (bestUnit != null)
            {
                return bestUnit;
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest open storage whose blueprint allows the material and that has at
        /// least matAmount free space. The range test compares squared distances, so with maxRange
        /// 10 a building at squared distance 100 is included and one at 101 is not.
        /// </summary>
        public StorageBuilding LookForMatDeposit(Point aroundPoint, int maxRange, Mats.Type matType, int matAmount)
        {
            SimplePriorityQueue<StorageBuilding, int> queue = new SimplePriorityQueue<StorageBuilding, int>();

            for (int x = (aroundPoint.x - maxRange - Area.areaSize); x <= (aroundPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - maxRange - Area.areaSize); y <= (aroundPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null && area.buildings != null)
                    {
                        foreach (Building building in area.buildings)
                        {
                            if (building is StorageBuilding)
                            {
                                StorageBuilding holder = building as StorageBuilding;
                                if (holder.GetBlueprint().storageDefaultValues[(int)matType].allowed)
                                {
                                    if (holder.status == Building.Status.open)
                                    {
                                        if (holder.storage.NumOfMats(matType, MatContainer.MatAmountParam.freeStorage) >= matAmount)
                                        {
                                            int dist = Point.SquareDist(building.point, aroundPoint);
                                            if (dist <= maxRange*maxRange)
                                            {
                                                queue.Enqueue(holder, dist);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Reports whether a site still missing materials could get any of them nearby. It returns
        /// false when the building is not under construction, has no construction site, or is
        /// missing nothing. Otherwise it returns true at the first storage within
        /// ActionConstruct.lookForMatRange that has a missing type available. Failing that, it
        /// returns true when a missing gatherable material has a resource cell that
        /// FindNearestResource finds within MatManager.resourceSearchDistance.
        /// </summary>
        public bool ConstrMatsInArea(Point aroundPoint, Building building)
        {
            List<Mats.Type> missingTypes = new List<Mats.Type>();
            BuildingBlueprint blueprint = building.GetBlueprint();
            if (building.status != Building.Status.underConstruction)
            {
                return false;
            }
            if (building.constructionSite == null)
            {
                return false;
            }
            for (int i = 0; i < blueprint.ConstructionMaterials(building.point).Length; i++)
            {
                if (blueprint.ConstructionMaterials(building.point)[i] > 0)
                {
                    // A type counts as missing when fewer have been delivered than the blueprint
                    // requires at this point. Amounts on the way do not count here.
                    if (building.constructionSite.delivered[i] < blueprint.ConstructionMaterials(building.point)[i])
                    {
                        missingTypes.Add((Mats.Type)i);
                    }
                }
            }

            if (missingTypes.Count == 0)
            {
                return false;
            }
            else
            {
                for (int x = (aroundPoint.x - ActionConstruct.lookForMatRange - Area.areaSize); x <= (aroundPoint.x + ActionConstruct.lookForMatRange + Area.areaSize); x += Area.areaSize)
                {
                    for (int y = (aroundPoint.y - ActionConstruct.lookForMatRange - Area.areaSize); y <= (aroundPoint.y + ActionConstruct.lookForMatRange + Area.areaSize); y += Area.areaSize)
                    {
                        Area area = GetAreaFromWorldPoint(new Point(x, y));
                        if (area != null)
                        {
                            if (area.buildings != null)
                            {
                                foreach (Building building2 in area.buildings)
                                {
                                    if (building2 is StorageBuilding)
                                    {
                                        if (Point.Distance(aroundPoint, building2.point) <= ActionConstruct.lookForMatRange)
                                        {
                                            StorageBuilding storage = building2 as StorageBuilding;
                                            foreach (Mats.Type type in missingTypes)
                                            {
                                                if (storage.storage.NumOfMats(type, MatContainer.MatAmountParam.available) > 0)
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                foreach (Mats.Type resourceType in missingTypes)
                {
                    if (MatManager.instance.blueprints[(int)resourceType].isGatherResource)
                    {
                        if (FindNearestResource(building, resourceType, MatManager.resourceSearchDistance) != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts, for each material still missing at the site, how much is available in storages
        /// within ActionConstruct.lookForMatRange. A missing gatherable type gets one more when a
        /// resource cell for it is found. Example: wood is missing and two storages hold 3 and 4,
        /// giving 7, or 8 if a wood cell is also found. Types not missing stay 0, and so does the
        /// whole array when the early checks fail.
        /// </summary>
        public int[] ConstrMatCountsInArea(Point aroundPoint, Building building)
        {
            int[] matsAvailable = new int[MatManager.NumOfMatTypes()];
            List<Mats.Type> missingTypes = new List<Mats.Type>();
            BuildingBlueprint blueprint = building.GetBlueprint();
            if (building.status != Building.Status.underConstruction)
            {
                return matsAvailable;
            }
            if (building.constructionSite == null)
            {
                return matsAvailable;
            }
            for (int i = 0; i < blueprint.ConstructionMaterials(building.point).Length; i++)
            {
                if (blueprint.ConstructionMaterials(building.point)[i] > 0)
                {
                    if (building.constructionSite.delivered[i] < blueprint.ConstructionMaterials(building.point)[i])
                    {
                        missingTypes.Add((Mats.Type)i);

                    }
                }
            }

            if (missingTypes.Count == 0)
            {
                return matsAvailable;
            }
            else
            {
                for (int x = (aroundPoint.x - ActionConstruct.lookForMatRange - Area.areaSize); x <= (aroundPoint.x + ActionConstruct.lookForMatRange + Area.areaSize); x += Area.areaSize)
                {
                    for (int y = (aroundPoint.y - ActionConstruct.lookForMatRange - Area.areaSize); y <= (aroundPoint.y + ActionConstruct.lookForMatRange + Area.areaSize); y += Area.areaSize)
                    {
                        Area area = GetAreaFromWorldPoint(new Point(x, y));
                        if (area != null)
                        {
                            if (area.buildings != null)
                            {
                                foreach (Building building2 in area.buildings)
                                {
                                    if (building2 is StorageBuilding)
                                    {
                                        if (Point.Distance(aroundPoint, building2.point) <= ActionConstruct.lookForMatRange)
                                        {
                                            StorageBuilding storage = building2 as StorageBuilding;
                                            foreach (Mats.Type type in missingTypes)
                                            {
                                                matsAvailable[(int)type] += storage.storage.NumOfMats(type, MatContainer.MatAmountParam.available);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                foreach (Mats.Type resourceType in missingTypes)
                {
                    if (MatManager.instance.blueprints[(int)resourceType].isGatherResource)
                    {
                        if (FindNearestResource(building, resourceType, MatManager.resourceSearchDistance) != null)
                        {
                            matsAvailable[(int)resourceType]++;
                        }
                    }
                }
            }
            return matsAvailable;
        }

        /// <summary>
        /// Lets every storage building in the queued areas refresh its connections, then empties
        /// the queue. Areas queued during the loop would change the list being enumerated, so
        /// AddRefreshArea must not be called from RefreshConnections.
        /// </summary>
        public void RefreshAreas()
        {
            foreach (Area area in areasToRefresh)
            {
                if (area.buildings != null)
                {
                    foreach (Building building in area.buildings)
                    {
                        if (building is StorageBuilding)
                        {
                            (building as StorageBuilding).RefreshConnections();
                        }
                    }
                }
            }
            areasToRefresh.Clear();
        }

        /// <summary>
        /// Queues every area overlapping the square of half-width range around the point, plus one
        /// more area on each side, as in the query scans. List.Contains keeps each area queued
        /// once.
        /// </summary>
        public void AddRefreshArea(Point aroundPoint, int range)
        {
            for (int x = (aroundPoint.x - range - Area.areaSize); x <= (aroundPoint.x + range + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - range - Area.areaSize); y <= (aroundPoint.y + range + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (!areasToRefresh.Contains(area))
                        {
                            areasToRefresh.Add(area);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the ground links of up to 16 queued areas per call and does nothing while a
        /// populate run is in progress. Water links and meeting points are left unchanged. Callers
        /// keep calling it until AllAreasRelinked returns true.
        /// </summary>
        public void RelinkAreas()
        {
            if (populatingAreas)
            {
                return;
            }
            for (int c = 0; c < 16; c++)
            {
                if (areasToRelink.Count == 0)
                {
                    return;
                }
                Area area = areasToRelink.Dequeue();
                for (int d = 0; d < 8; d++)
                {
                    float cost = 0;
                    area.groundLinks[d] = FindLinkGround(area, areaDIRS[d], out cost);
                    area.groundLinkCosts[d] = cost;
                }
                // Cached floods of buildings in a relinked area are cleared and dropped, so the
                // next house or material query rebuilds them from the current map.
                if (area.buildings != null)
                {
                    foreach (Building building in area.buildings)
                    {
                        if (building.floodPF != null)
                        {
                            building.floodPF.Clear();
                            building.floodPF = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues the 3×3 block of areas around the point, sampling at −areaSize, 0 and +areaSize.
        /// With point.x = 40 and areaSize 16 the samples 24, 40 and 56 give columns 1, 2 and 3.
        /// </summary>
        public void AddRelinkArea(Point aroundPoint)
        {
            for (int x = (aroundPoint.x - Area.areaSize); x <= (aroundPoint.x + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - Area.areaSize); y <= (aroundPoint.y + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if(!areasToRelink.Contains(area))
                        {
                            areasToRelink.Enqueue(area);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True once the relink queue is empty. It says nothing about whether a populate run is
        /// still in progress.
        /// </summary>
        public bool AllAreasRelinked()
        {
            return areasToRelink.Count == 0;
        }

        /// <summary>
        /// Returns the nearest living unit not riding in a vehicle within maxRange, or null.
        /// </summary>
        public Unit FindClosestUnit(Point fromPoint, int maxRange)
        {
            SimplePriorityQueue<Unit> queue = new SimplePriorityQueue<Unit>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.Health() != 0f)
                                {
                                    if (unit.inVehicle == null)
                                    {
                                        float dist = Point.Distance(unit.point, fromPoint);
                                        if (dist <= maxRange)
                                        {
                                            queue.Enqueue(unit, dist);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest unit of the type within maxRange. There is no health or vehicle
        /// check, so dead units and riders can be returned.
        /// </summary>
        public Unit FindClosestUnit(Point fromPoint, int maxRange, Unit.Type type)
        {
            SimplePriorityQueue<Unit> queue = new SimplePriorityQueue<Unit>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.type == type)
                                {
                                    float dist = Point.Distance(unit.point, fromPoint);
                                    if (dist <= maxRange)
                                    {
                                        queue.Enqueue(unit, dist);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest unit with no workplace and no queued actions, of any type and
        /// without a health check.
        /// </summary>
        public Unit FindClosestFreeUnit(Point fromPoint, int maxRange)
        {
            SimplePriorityQueue<Unit> queue = new SimplePriorityQueue<Unit>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.GetWorkplace() == null)
                                {
                                    if (unit.actions.Count <= 0)
                                    {
                                        float dist = Point.Distance(unit.point, fromPoint);
                                        if (dist <= maxRange)
                                        {
                                            queue.Enqueue(unit, dist);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest vehicle of the type with no crew within maxRange. Units in
        /// sim.unitsToAdd that are not yet registered are included as well.
        /// </summary>
        public Unit FindClosestFreeVehicle(Point fromPoint, int maxRange, Unit.Type vehicle)
        {
            SimplePriorityQueue<Unit> queue = new SimplePriorityQueue<Unit>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.type == vehicle)
                                {
                                    if (unit.crew == null || unit.crew.Count <= 0)
                                    {
                                        float dist = Point.Distance(unit.point, fromPoint);
                                        if (dist <= maxRange)
                                        {
                                            queue.Enqueue(unit, dist);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < SimManager.instance.sim.unitsToAdd.Count; i++)
            {
                Unit unit = SimManager.instance.sim.unitsToAdd[i];
                if (unit.type == vehicle)
                {
                    if (unit.crew == null || unit.crew.Count <= 0)
                    {
                        float dist = Point.Distance(unit.point, fromPoint);
                        if (dist <= maxRange)
                        {
                            queue.Enqueue(unit, dist);
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// A shared buffer for FindUnitsInRange and FindUnitsOnPoint. Each call clears it and
        /// returns a ToArray copy, so an array returned earlier is not changed by a later call.
        /// </summary>
        private List<Unit> unitsInRange = new List<Unit>();
        /// <summary>
        /// Returns every living unit within maxRange of the point, in no ranked order.
        /// </summary>
        public Unit[] FindUnitsInRange(Point fromPoint, int maxRange)
        {
            unitsInRange.Clear();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.Health() > 0f)
                                {
                                    if(Point.Distance(fromPoint, unit.point) <= maxRange)
                                    {
                                        unitsInRange.Add(unit);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return unitsInRange.ToArray();
        }

        /// <summary>
        /// Looks only in the area containing the point and returns the living units whose point
        /// equals it.
        /// </summary>
        public Unit[] FindUnitsOnPoint(Point point)
        {
            unitsInRange.Clear();

            Area area = GetAreaFromWorldPoint(point);
            if (area != null)
            {
                if (area.units != null)
                {
                    for (int i = area.units.Count - 1; i >= 0; i--)
                    {
                        Unit unit = area.units[i];
                        if (unit.Health() > 0f)
                        {
                            if (unit.point == point)
                            {
                                unitsInRange.Add(unit);
                            }
                        }
                    }
                }
            }
            return unitsInRange.ToArray();
        }

        /// <summary>
        /// A reusable buffer for FindTargetsInRange, cleared on each call and copied out with
        /// ToArray.
        /// </summary>
        private List<Point> targetsInRange = new List<Point>();
        /// <summary>
        /// Collects the cells of everything that counts as a target within maxRange: living units,
        /// buildings with health above 0, and houses with liberation above 0. A cell can appear
        /// more than once when several of these share it.
        /// </summary>
        public Point[] FindTargetsInRange(Point fromPoint, int maxRange)
        {
            targetsInRange.Clear();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit != null && unit.Health() > 0f)
                                {
                                    if (Point.Distance(fromPoint, unit.point) <= maxRange)
                                    {
                                        targetsInRange.Add(unit.point);
                                    }
                                }
                            }
                        }
                        if (area.buildings != null)
                        {
                            for (int i = area.buildings.Count - 1; i >= 0; i--)
                            {
                                if (area.buildings[i] != null && area.buildings[i].Health() > 0f)
                                {
                                    if (Point.Distance(fromPoint, area.buildings[i].point) <= maxRange)
                                    {
                                        targetsInRange.Add(area.buildings[i].point);
                                    }
                                }
                            }
                        }
                        if (area.houses != null)
                        {
                            for (int i = area.houses.Count - 1; i >= 0; i--)
                            {
                                var house = BuildingManager.instance.GetHouse(area.houses[i]);
                                if (house !=null)
                                {
                                    if (house.liberation > 0)
                                    {
                                        if (Point.Distance(fromPoint, area.houses[i]) <= maxRange)
                                        {
                                            targetsInRange.Add(area.houses[i]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return targetsInRange.ToArray();
        }

        /// <summary>
        /// Picks the wounded non-vehicle unit within range with the lowest weight and no enemy
        /// around. The weight is distance + 100 × health / hitpoints, plus 50 each when a medic is
        /// already assigned, when the unit is a housekeeper, and when it is not Wounded. Example:
        /// distance 10 and 30 of 60 health gives 60, or 110 with a medic assigned.
        /// </summary>
        public Unit FindUnitToHeal(Point fromPoint, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<Unit, float> queue = new SimplePriorityQueue<Unit, float>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (!unit.FullHealth())
                                {
                                    if (!unit.GetBlueprint().isVehicle)
                                    {
                                        float dist = Point.Distance(unit.point, fromPoint);
                                        if (dist <= maxRange)
                                        {
                                            Action.Type type = unit.CurrentActionType();
                                            // A unit on foot is skipped when its current action
                                            // type is one that Action.DontHealMe excludes. A rider
                                            // is skipped while its vehicle has queued actions. The
                                            // goto bypasses the rider branch and leads both cases
                                            // to the shared enemy check.
                                            if (unit.inVehicle == null)
                                            {
                                                if (!Action.DontHealMe(type))
                                                {
                                                    goto caontinuu;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                if(unit.inVehicle.actions.Count > 0)
                                                {
                                                    continue;
                                                }
                                            }
                                            caontinuu:;
                                            if (!SimManager.instance.sim.horde.EnemyPresentAround(unit.point))
                                            {
                                                float weight = dist + ((unit.Health() / unit.GetBlueprint().hitpoints) * 100);
                                                if (unit.medic != null)
                                                    weight += 50;
                                                if (unit.type == Unit.Type.housekeeper)
                                                {
                                                    weight += 50;
                                                }
                                                if (!unit.Wounded())
                                                    weight += 50;
                                                queue.Enqueue(unit, weight);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest unit able to heal forUnit, or null. The unit's blueprint must supply
        /// bandages, and it must have bandageHeal left or bandages stored. It must be idle or on an
        /// attack move, standing on a ground-passable cell with no enemy on it. The cast to
        /// ActionMoveTo relies on moveTo actions being of that class.
        /// </summary>
        public Unit FindHealer(Unit forUnit, int maxRange)
        {
            SimplePriorityQueue<Unit> queue = new SimplePriorityQueue<Unit>();

            for (int x = (forUnit.point.x - maxRange - Area.areaSize); x <= (forUnit.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (forUnit.point.y - maxRange - Area.areaSize); y <= (forUnit.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.GetBlueprint().readySupplies.Contains(Mats.Type.bandage))
                                {
                                    if (unit.bandageHeal > 0 || unit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored)!=0)
                                    {
                                        if (unit.CurrentActionType() == Action.Type.none || (unit.CurrentActionType() == Action.Type.moveTo && (unit.CurrentAction() as ActionMoveTo).attackMove))
                                        {

                                            if (UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, unit.point))
                                            {
                                                if (!SimManager.instance.sim.horde.EnemyPresent(unit.point))
                                                {
                                                    float dist = Point.Distance(unit.point, forUnit.point);
                                                    if (dist <= maxRange)
                                                    {
                                                        queue.Enqueue(unit, dist);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Returns the area whose meeting point is nearest to the point by path, or null. Ground
        /// checks the 3×3 areas around the point's area; water widens that to 5×5 through
        /// extraRange 1. The multi-target flood is limited to areaSize × (2 + extraRange), which is
        /// 32 or 48 cells with areaSize 16. Its result is mapped back to the area containing the
        /// reached meeting point.
        /// </summary>
        public Area NearestMeetingPoint(Point point, UnitBlueprint.MovementType movementType)
        {
            List<Point> meetPoints = new List<Point>();
            AreaPoint ap = Area.PointToArea(point);
            int extraRange = 0;
            if (movementType == UnitBlueprint.MovementType.water)
            {
                extraRange = 1;
            }
            for (int x = ap.x - 1 - extraRange; x < ap.x + 2 + extraRange; x++)
            {
                for (int y = ap.y - 1 - extraRange; y < ap.y + 2 + extraRange; y++)
                {
                    Area area = GetAreaByAreaPoint(new AreaPoint(x, y));
                    if (area != null)
                    {
                        if (movementType == UnitBlueprint.MovementType.ground && area.groundMeeting != null)
                        {
                            meetPoints.Add(area.groundMeeting);
                        }
                        if (movementType == UnitBlueprint.MovementType.water && area.waterMeeting != null)
                        {
                            meetPoints.Add(area.waterMeeting);
                        }
                    }
                }
            }
            
            // With no meeting points nearby, no flood is run at all.
            if(meetPoints.Count == 0)
            {
                return null;
            }
            
            FloodMultiTargetPathfinder flood = new FloodMultiTargetPathfinder(point, meetPoints, Area.areaSize * (2+extraRange), movementType);
            if(flood.result==null)
            {
                flood = null;
                return null;
            }
            return GetAreaFromWorldPoint(flood.result);
        }


        /// <summary>
        /// Returns the resource cell with the lowest walking cost among cells in Onions sets 0 to
        /// maxRange − 1 around the point whose biome yields the resource with a positive load. An
        /// unreachable cell is scored by the nearest reachable cell, but the returned point is
        /// still the resource cell. A new flood is built on every call.
        /// </summary>
        public Point FindNearestResource(Point fromPoint, Mats.Type resource, int maxRange)
        {
            SimplePriorityQueue<Point> queueA = new SimplePriorityQueue<Point>();
            FloodUnitWalkPathfinder flood = new FloodUnitWalkPathfinder(fromPoint, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            for (int range = 0; range < maxRange; range++)
            {
                for (int i = 0; i < Onions.onions[range].Length; i++)
                {
                    Point point = fromPoint + Onions.onions[range][i];
                    int load;
                    Biome biome = Grid.instance.GetBiome(point, out load);
                    if (biome != null && biome.resource == resource)
                    {
                        if (load > 0)
                        {
                            if (flood.ContainsKey(point))
                            {
                                queueA.Enqueue(point, flood.CostSoFar(point));
                            }
                            else
                            {
                                Point acceptablePoint = flood.NearestAccesible(point);
                                if (acceptablePoint != null && flood.ContainsKey(acceptablePoint))
                                {
                                    queueA.Enqueue(point, flood.CostSoFar(acceptablePoint));
                                }
                            }
                        }
                    }
                }
            }
            if (queueA.Count > 0)
            {
                return queueA.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Same search, but around a building using its cached flood, which is created on first use
        /// with 1.5 × maxRange as its second limit.
        /// </summary>
        public Point FindNearestResource(Building building, Mats.Type resource, int maxRange)
        {
            SimplePriorityQueue<Point> queueA = new SimplePriorityQueue<Point>();
            if (building.floodPF == null)
            {
                building.floodPF = new FloodUnitWalkPathfinder(building, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            }
            FloodUnitWalkPathfinder flood = building.floodPF;
            for (int range = 0; range < maxRange; range++)
            {
                for (int i = 0; i < Onions.onions[range].Length; i++)
                {
                    Point point = building.point + Onions.onions[range][i];
                    int load;
                    Biome biome = Grid.instance.GetBiome(point, out load);
                    if (biome != null && biome.resource == resource)
                    {
                        if (load > 0)
                        {
                            if (flood.ContainsKey(point))
                            {
                                queueA.Enqueue(point, flood.CostSoFar(point));
                            }
                            else
                            {
                                Point acceptablePoint = flood.NearestAccesible(point);
                                if (acceptablePoint != null && flood.ContainsKey(acceptablePoint))
                                {
                                    queueA.Enqueue(point, flood.CostSoFar(acceptablePoint));
                                }
                            }
                        }
                    }
                }
            }
            if (queueA.Count > 0)
            {
                return queueA.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Finds an open, living storage that does not produce the material and has free space for
        /// it, within maxRange. A port only ships to ports; other buildings may ship to any
        /// storage. The priority is the floored distance minus the free space clamped to [0,
        /// maxRange]. With maxRange 20, a store 15 away with 40 free scores −5 and beats one 5 away
        /// with 3 free, which scores 2.
        /// </summary>
        public StorageBuilding FindStorageToDeliverMat(StorageBuilding fromStorage, Mats.Type matType, int maxRange)
        {
            SimplePriorityQueue<StorageBuilding, int> queue = new SimplePriorityQueue<StorageBuilding, int>();

            for (int x = (fromStorage.point.x - maxRange - Area.areaSize); x <= (fromStorage.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromStorage.point.y - maxRange - Area.areaSize); y <= (fromStorage.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int i = area.buildings.Count - 1; i >= 0; i--)
                            {
                                if (area.buildings[i] is StorageBuilding)
                                {
                                    StorageBuilding building = area.buildings[i] as StorageBuilding;
                                    if (building.status == Building.Status.open)
                                    {
                                        if (building.Health() != 0f)
                                        {
                                            if (fromStorage.type != Building.Type.port || building.type == Building.Type.port)
                                            {
                                                if (!building.ProducesMat(matType))
                                                {
                                                    int freeSpace = building.storage.NumOfMats(matType, MatContainer.MatAmountParam.freeStorage);
                                                    if (freeSpace != 0)
                                                    {
                                                        int dist = Mathf.FloorToInt(Point.Distance(fromStorage.point, building.point));
                                                        if (dist <= maxRange)
                                                        {
                                                            queue.Enqueue(building, dist-Mathf.Clamp(freeSpace, 0, maxRange));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count == 0)
            {
                return null;
            }
            return queue.Dequeue();
        }

        /// <summary>
        /// Finds another open, living storage that has the material available, lies within
        /// maxRange, and either produces the material or is a plain storage. The priority is the
        /// floored distance minus the stock edge clamped to [0, maxRange]. When both buildings are
        /// functionStorage, the candidate must hold more than forStorage, and the edge is the
        /// difference. Example: 30 against 10 gives 20, so with distance 12 and maxRange 15 the
        /// priority is 12 − 15 = −3.
        /// </summary>
        public StorageBuilding FindMaterialSupplySource(StorageBuilding forStorage, Mats.Type matType, int maxRange)
        {
            SimplePriorityQueue<StorageBuilding, int> queue = new SimplePriorityQueue<StorageBuilding, int>();

            for (int x = (forStorage.point.x - maxRange - Area.areaSize); x <= (forStorage.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (forStorage.point.y - maxRange - Area.areaSize); y <= (forStorage.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int i = area.buildings.Count - 1; i >= 0; i--)
                            {
                                if (area.buildings[i] is StorageBuilding)
                                {
                                    StorageBuilding building = area.buildings[i] as StorageBuilding;
                                    if (building.status == Building.Status.open)
                                    {
                                        if (building.point != forStorage.point)
                                        {
                                            if (building.Health() != 0f)
                                            {
                                                int notMyMats = building.storage.NumOfMats(matType, MatContainer.MatAmountParam.available);
                                                if (notMyMats != 0)
                                                {
                                                    int notMyMatMats = forStorage.storage.NumOfMats(matType, MatContainer.MatAmountParam.available);
                                                    int totalMatsPriority = notMyMats;
                                                    if (building.GetBlueprint().functionStorage && forStorage.GetBlueprint().functionStorage)
                                                    {
                                                        if (notMyMatMats >= notMyMats)
                                                        {
                                                            continue;
                                                        }
                                                        totalMatsPriority = Mathf.Abs(notMyMats - notMyMatMats);
                                                    }
                                                    int factor = Mathf.FloorToInt(Point.Distance(forStorage.point, building.point));
                                                    if (factor <= maxRange)
                                                    {
                                                        if (building.ProducesMat(matType) || building.GetBlueprint().functionStorage)
                                                        {
                                                            queue.Enqueue(building, factor - Mathf.Clamp(totalMatsPriority, 0, maxRange));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count == 0)
            {
                return null;
            }
            return queue.Dequeue();
        }

        /// <summary>
        /// True when any open, living storage in the scanned areas has the material available.
        /// There is no per-building distance test; every storage in those areas counts.
        /// </summary>
        public bool HasMaterialSupplySource(Point point, Mats.Type matType, int maxRange)
        {
            for (int x = (point.x - maxRange - Area.areaSize); x <= (point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (point.y - maxRange - Area.areaSize); y <= (point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int i = area.buildings.Count - 1; i >= 0; i--)
                            {
                                if (area.buildings[i] is StorageBuilding)
                                {
                                    StorageBuilding building = area.buildings[i] as StorageBuilding;
                                    if (building.status == Building.Status.open)
                                    {
                                        if (building.Health() != 0f)
                                        {
                                            if (building.storage.NumOfMats(matType, MatContainer.MatAmountParam.available) > 0)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns up to blueprint.defaultDesiredworkers idle, living workers without a workplace,
        /// in order of walking cost from the building. Candidates come from the areas around
        /// fromPoint and must be reachable by the building's flood and within maxRange of
        /// fromPoint. A depot takes vehicles driven by a housekeeper, or housekeepers on foot only
        /// while it is under construction; other buildings take only housekeepers. If
        /// defaultDesiredworkers is 0 or less, the count never matches and every candidate is
        /// returned.
        /// </summary>
        public Unit[] FindWorkers(Point fromPoint, int maxRange, Building building)
        {
            SimplePriorityQueue<Unit> queue = new SimplePriorityQueue<Unit>();
            FloodUnitWalkPathfinder flood = new FloodUnitWalkPathfinder(building, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            BuildingBlueprint blueprint = building.GetBlueprint();
            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (flood.ContainsKey(unit.point))
                                {
                                    if (blueprint.allowedWorkers.Contains(unit.type))
                                    {
                                        if (blueprint.functionDepot)
                                        {
                                            if (unit.GetBlueprint().isVehicle)
                                            {
                                                if (!unit.HasDriver())
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (unit.crew[0].type != Unit.Type.housekeeper)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (building.status != Building.Status.underConstruction)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (unit.type != Unit.Type.housekeeper)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            
                                        }
                                        else
                                        {
                                            if (unit.type != Unit.Type.housekeeper)
                                            {
                                                continue;
                                            }
                                        }
                                        if (unit.Health() != 0f)
                                        {
                                            if (unit.GetWorkplace() == null)
                                            {
                                                if (unit.CurrentAction()==null)
                                                {
                                                    float dist = Point.Distance(fromPoint, unit.point);
                                                    if (dist <= maxRange)
                                                    {
                                                        queue.Enqueue(unit, flood.CostSoFar(unit.point));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            List<Unit> foundUnits = new List<Unit>();
            while (queue.Count > 0)
            {
                foundUnits.Add(queue.Dequeue());
                if(foundUnits.Count == blueprint.defaultDesiredworkers)
                {
                    break;
                }
            }
            return foundUnits.ToArray();
        }

        /// <summary>
        /// Counts idle, living workers without a workplace that a flood from fromPoint reaches. For
        /// depots, units on foot must be housekeepers whatever the building's state, since only a
        /// blueprint is given. There is no straight-distance check; the flood's limits decide.
        /// </summary>
        public int NumOfWorkersInRange(Point fromPoint, int maxRange, BuildingBlueprint blueprint)
        {
            int numOfWorkers = 0;
            FloodUnitWalkPathfinder flood = new FloodUnitWalkPathfinder(fromPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (flood.ContainsKey(unit.point))
                                {
                                    if (blueprint.allowedWorkers.Contains(unit.type))
                                    {
                                        if (blueprint.functionDepot)
                                        {
                                            if (unit.GetBlueprint().isVehicle)
                                            {
                                                if (!unit.HasDriver())
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (unit.crew[0].type != Unit.Type.housekeeper)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (unit.type != Unit.Type.housekeeper)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (unit.type != Unit.Type.housekeeper)
                                            {
                                                continue;
                                            }
                                        }
                                        if (unit.Health() != 0f)
                                        {
                                            if (unit.GetWorkplace() == null)
                                            {
                                                if (unit.CurrentAction() == null)
                                                {
                                                    numOfWorkers++;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return numOfWorkers;
        }

        /// <summary>
        /// Same eligibility rules as NumOfWorkersInRange, but it uses the caller's flood and
        /// returns true at the first match.
        /// </summary>
        public bool HasWorkerInRange(Point fromPoint, FloodUnitWalkPathfinder flood, int maxRange, BuildingBlueprint blueprint)
        {
            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (flood.ContainsKey(unit.point))
                                {
                                    if (blueprint.allowedWorkers.Contains(unit.type))
                                    {
                                        if (blueprint.functionDepot)
                                        {
                                            if (unit.GetBlueprint().isVehicle)
                                            {
                                                if (!unit.HasDriver())
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (unit.crew[0].type != Unit.Type.housekeeper)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (unit.type != Unit.Type.housekeeper)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (unit.type != Unit.Type.housekeeper)
                                            {
                                                continue;
                                            }
                                        }
                                        if (unit.Health() != 0f)
                                        {
                                            if (unit.GetWorkplace() == null)
                                            {
                                                if (unit.CurrentAction() == null)
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the single best worker, judged as in FindWorkers with the distance measured from
        /// the building. Ports are handed to FindRaftForPort instead. The loop returns on its first
        /// pass, which is the lowest flood cost.
        /// </summary>
        public Unit FindWorker(int maxRange, Building forBuilding)
        {
            if (forBuilding.type == Building.Type.port)
            {
                return FindRaftForPort(forBuilding, maxRange);
            }

            SimplePriorityQueue<Unit> queue = new SimplePriorityQueue<Unit>();

            FloodUnitWalkPathfinder flood = new FloodUnitWalkPathfinder(forBuilding, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = (forBuilding.point.x - maxRange - Area.areaSize); x <= (forBuilding.point.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (forBuilding.point.y - maxRange - Area.areaSize); y <= (forBuilding.point.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (flood.ContainsKey(unit.point))
                                {
                                    if (forBuilding.GetBlueprint().allowedWorkers.Contains(unit.type))
                                    {
                                        if (forBuilding.GetBlueprint().functionDepot)
                                        {
                                            if (unit.GetBlueprint().isVehicle)
                                            {
                                                if (!unit.HasDriver())
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (unit.crew[0].type != Unit.Type.housekeeper)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (forBuilding.status != Building.Status.underConstruction)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (unit.type != Unit.Type.housekeeper)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (unit.type != Unit.Type.housekeeper)
                                            {
                                                continue;
                                            }
                                        }
                                        if (unit.Health() != 0f)
                                        {
                                            if (unit.GetWorkplace() == null)
                                            {
                                                if (unit.CurrentAction() == null)
                                                {
                                                    float distToBuild = Point.Distance(forBuilding.point, unit.point);
                                                    if (distToBuild <= maxRange)
                                                    {
                                                        queue.Enqueue(unit, flood.CostSoFar(unit.point));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            while (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Ports are staffed by rafts: living, idle, without a workplace and with a driver. They
        /// are ranked by straight distance, because no ground flood is involved.
        /// </summary>
        private Unit FindRaftForPort(Building port, int maxRange)
        {
            Point fromPoint = port.point;
            SimplePriorityQueue<Unit> queue = new SimplePriorityQueue<Unit>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.type == Unit.Type.raft)
                                {
                                    if (unit.Health() != 0f)
                                    {
                                        if (unit.GetWorkplace() == null)
                                        {
                                            if (unit.CurrentAction() == null)
                                            {
                                                if (unit.HasDriver())
                                                {
                                                    float dist = Point.Distance(fromPoint, unit.point);
                                                    if (dist <= maxRange)
                                                    {
                                                        queue.Enqueue(unit, dist);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Returns the reachable building with a free job that accepts forUnit and has the lowest
        /// walking cost from the point. Walls qualify only when they are also cannons. Buildings
        /// with an enemy within 5 cells are skipped, and the range test compares squared distances.
        /// </summary>
        public Building FindVacantJob(Point fromPoint, int maxRange, Unit forUnit)
        {
            FloodUnitWalkPathfinder flood = new FloodUnitWalkPathfinder(fromPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            SimplePriorityQueue<Building> queue = new SimplePriorityQueue<Building>();

            for (int x = (fromPoint.x - maxRange - Area.areaSize); x <= (fromPoint.x + maxRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (fromPoint.y - maxRange - Area.areaSize); y <= (fromPoint.y + maxRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int i = area.buildings.Count - 1; i >= 0; i--)
                            {
                                Building building = area.buildings[i];
                                if (flood.ContainsKey(building.point))
                                {
                                    if (building.HasFreeJob())
                                    {
                                        if (building.AcceptsWorker(forUnit))
                                        {
                                            if (!building.GetBlueprint().functionWall || building.GetBlueprint().functionCannon)
                                            {
                                                if (!SimManager.instance.sim.horde.EnemyPresentAround(building.point, 5))
                                                {
                                                    if (Point.SquareDist(fromPoint, building.point) <= maxRange * maxRange)
                                                    {
                                                        queue.Enqueue(building, flood.CostSoFar(building.point));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (queue.Count == 0)
            {
                return null;
            }
            return queue.Dequeue();
        }

        /// <summary>
        /// Bugs may spawn only when nothing within minClearSpawnRange, using a strict less-than, is
        /// a house with liberation above 0, a living unit, or a building not under construction.
        /// With the range at 10, a unit 9.9 cells away blocks the spawn and one at exactly 10 does
        /// not. Construction sites never block it.
        /// </summary>
        public bool CanSpawnBugs(Point aroundPoint)
        {
            for (int x = (aroundPoint.x - minClearSpawnRange - Area.areaSize); x <= (aroundPoint.x + minClearSpawnRange + Area.areaSize); x += Area.areaSize)
            {
                for (int y = (aroundPoint.y - minClearSpawnRange - Area.areaSize); y <= (aroundPoint.y + minClearSpawnRange + Area.areaSize); y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int i = area.houses.Count - 1; i >= 0; i--)
                            {
                                House house = BuildingManager.instance.GetHouse(area.houses[i]);
                                if (house != null)
                                {
                                    if (house.liberation > 0)
                                    {
                                        if (Point.Distance(house.point, aroundPoint) < minClearSpawnRange)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        if (area.units != null)
                        {
                            for (int i = area.units.Count - 1; i >= 0; i--)
                            {
                                Unit unit = area.units[i];
                                if (unit.Health() != 0f)
                                {
                                    if (Point.Distance(unit.point, aroundPoint) < minClearSpawnRange)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        if (area.buildings != null)
                        {
                            for (int i = area.buildings.Count - 1; i >= 0; i--)
                            {
                                Building building = area.buildings[i];
                                if (building.status != Building.Status.underConstruction)
                                {
                                    if (Point.Distance(building.point, aroundPoint) < minClearSpawnRange)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
