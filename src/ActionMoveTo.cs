/*
 * Moves a unit tile by tile along a grid path toward a destination, spending a per-step distance
 * budget scaled by tile cost. Short trips get one full path from Pathfinder, either in a
 * constructor (high priority, with time left in the step) or lazily in Advance. Long trips get
 * coarse waypoints from LongPathfinder in longPath, and Advance repeatedly plans a short leg to
 * the last waypoint. Both lists are consumed from their end, and when nothing is left the unit
 * snaps to destinationX/destinationZ and Complete runs, which for rockets and shuttles also
 * detonates or unloads and kills the unit. The static counters firstSkippedPF_ID and
 * skippedPF_IDcatchUp are shared by all instances to defer low-priority pathfinding once the
 * step's time budget is spent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;


namespace Brinetor
{
	[Serializable]
	public class ActionMoveTo : Action
	{
		/// <summary>
		/// Multiplier on Area.areaSize: trips shorter than areaSize times this get a direct
		/// Pathfinder path, longer ones go through LongPathfinder.
		/// </summary>
		[System.NonSerialized]
		public static float switchToLongPathfinder = 4f;
		
		/// <summary>
		/// Tile holding destinationX/destinationZ; pathfinding targets this tile, while the final
		/// snap uses the exact float coordinates.
		/// </summary>
		public Point destination;
		public float progress; //how much we already moved of 1 tile (0 to 1)
		/// <summary>
		/// Index of the unit's current tile in path, which is stored goal-first with the unit's
		/// tile last; Advance finishes the path once this drops below zero.
		/// </summary>
		public int pathIndex;  //if this gets zero, we are there
		public float destinationX;
		public float destinationZ;
		public List<Point> path; //if null, use long path
		public List<Point> longPath; //only used if normal path is null, path will then be refreshed each frame
		/// <summary>
		/// Parallel to path; true marks a diagonal step, which costs Pathfinder.diagonalLength
		/// instead of 1.
		/// </summary>
		public List<bool> pathDiagonals; //same size as path
		/// <summary>
		/// When above zero this replaces unit.Speed() as the speed used in Advance.
		/// </summary>
		public float limitSpeed; //e.g. if unit requests bicycle refine materials -> only walk
		[System.NonSerialized]
		private float moveCost = 1f; //you get slower when walking over long grass (clutters)
		/// <summary>
		/// Low-priority moves may skip pathfinding in a step when the unit is not focused and the
		/// step is short on time.
		/// </summary>
		public MovePriority priority;
		public bool attackMove; //if unit contact enemy, create fight action and go
		public bool avoidEnemy; //slow down around enemy, enemy damage gets multiplied too
		[System.NonSerialized]
		public bool dontRunInEnemy; //used to check if unit has to stay in enemy
		[System.NonSerialized]
		public Action dependsOnIt; //delete this action if dependsOnIt is done
		
		/// <summary>
		/// The unit's tile at the moment the move was created.
		/// </summary>
		[System.NonSerialized]
		public Point comingFrom;
		
		/// <summary>
		/// Air units get 100000 so they practically never switch to LongPathfinder; every other
		/// type uses switchToLongPathfinder, e.g. 4 times Area.areaSize.
		/// </summary>
		public static float SwitchToLongPathfinderThreshhold(UnitBlueprint.MovementType movementType)
		{
			if(movementType == UnitBlueprint.MovementType.air)
			{
				return 100000;
			}
			return switchToLongPathfinder;
		}
		
		public enum MovePriority
		{
			high = 0,
			low = 1,
		}
		
		//->if distance is low -> one full path
		public ActionMoveTo(Unit unit, float destinationX, float destinationZ, MovePriority priority, Action dependsOnIt, bool avoidEnemy)
		{
			// Destination tile is the floor of the float target, e.g. (12.7, 3.2) gives tile (12,
			// 3).
			this.type = Type.moveTo;
			this.unit = unit;
			this.destination = new Point((int)Mathf.Floor(destinationX), (int)Mathf.Floor(destinationZ));
			moveCost = 1f;
			this.destinationX = destinationX;
			this.destinationZ = destinationZ;
			this.priority = priority;
			this.dependsOnIt = dependsOnIt;
			this.avoidEnemy = avoidEnemy;
			limitSpeed = 0;
			comingFrom = unit.point;
			// Pathfinding here is only tried for high priority and while under 95% of
			// Sim.maxSimTimeMiliSec is used; otherwise path stays null and Advance plans it later.
			if(priority == MovePriority.high && SimManager.instance.sim.stopwatch.ElapsedMilliseconds < Sim.maxSimTimeMiliSec * 0.95f)
			{
				Pathfinder pathfinder = null;
				if(Point.Distance(unit.point, destination) < Area.areaSize * ActionMoveTo.SwitchToLongPathfinderThreshhold(UnitManager.instance.blueprints[(int)unit.type].movementType))
				{
					pathfinder = new Pathfinder(unit.point, destination, UnitManager.instance.blueprints[(int)unit.type].movementType, avoidEnemy, 2048);
					// With no path found, the dependent action is completed and the constructor
					// returns with path null, so Advance will try planning again.
					if(pathfinder == null || pathfinder.path.Count == 0)
					{
						pathfinder = null;
						if(dependsOnIt != null)
						{
							dependsOnIt.Complete();
						}
						return;
					}
					// Copies the pathfinder's lists so this action owns and may shrink them.
					path = new List<Point>(pathfinder.path);
					pathDiagonals = new List<bool>(pathfinder.pathDiagonals);

					pathfinder = null;
					priority = MovePriority.low;
					// Puts the unit on the path's last element, which is its starting tile.
					TrimPathIndex();
				}
			}
			progress = 0f;
		}
		
		//->if distance is low -> one full path
		public ActionMoveTo(Unit unit, Point goal, MovePriority priority, Action dependsOnIt, bool avoidEnemy)
		{
			type = Type.moveTo;
			this.unit = unit;
			this.destination = new Point(goal.x, goal.y);
			moveCost = 1f;
			// A random fraction from SimRandom.Value01() is added so units ordered to the same
			// tile end at different spots inside it.
			this.destinationX = destination.x + SimRandom.Value01();
			this.destinationZ = destination.y + SimRandom.Value01();
			this.priority = priority;
			this.dependsOnIt = dependsOnIt;
			this.avoidEnemy = avoidEnemy;
			comingFrom = unit.point;
			limitSpeed = 0;
			if(priority == MovePriority.high && SimManager.instance.sim.stopwatch.ElapsedMilliseconds < Sim.maxSimTimeMiliSec * 0.95f)
			{
				Pathfinder pathfinder = null;
				if(Point.Distance(unit.point, destination) < Area.areaSize * ActionMoveTo.SwitchToLongPathfinderThreshhold(UnitManager.instance.blueprints[(int)unit.type].movementType))
				{
					pathfinder = new Pathfinder(unit.point, destination, UnitManager.instance.blueprints[(int)unit.type].movementType, avoidEnemy, 2048);
					if(pathfinder == null || pathfinder.path.Count == 0)
					{
						pathfinder = null;
						if(dependsOnIt != null)
						{
							dependsOnIt.Complete();
						}
						return;
					}
					path = new List<Point>(pathfinder.path);
					pathDiagonals = new List<bool>(pathfinder.pathDiagonals);

					pathfinder = null;
					priority = MovePriority.low;
					TrimPathIndex();
				}
			}
			progress = 0f;
		}
		
		//->if distance is low -> one full path
		public ActionMoveTo(Unit unit, Point goal, MovePriority priority, Action dependsOnIt, bool avoidEnemy, bool attackMove)
		{
			// Same as the previous constructor, plus attackMove, which lets Advance break off into
			// fight actions.
			this.type = Type.moveTo;
			this.unit = unit;
			this.destination = new Point(goal.x, goal.y);
			moveCost = 1f;
			this.destinationX = destination.x + SimRandom.Value01();
			this.destinationZ = destination.y + SimRandom.Value01();
			this.priority = priority;
			this.dependsOnIt = dependsOnIt;
			this.avoidEnemy = avoidEnemy;
			this.attackMove = attackMove;
			comingFrom = unit.point;
			limitSpeed = 0;
			if(priority == MovePriority.high && SimManager.instance.sim.stopwatch.ElapsedMilliseconds < Sim.maxSimTimeMiliSec * 0.95f)
			{
				Pathfinder pathfinder = null;
				if(Point.Distance(unit.point, destination) < Area.areaSize * ActionMoveTo.SwitchToLongPathfinderThreshhold(UnitManager.instance.blueprints[(int)unit.type].movementType))
				{
					pathfinder = new Pathfinder(unit.point, destination, UnitManager.instance.blueprints[(int)unit.type].movementType, avoidEnemy, 2048);
					if(pathfinder == null || pathfinder.path.Count == 0)
					{
						pathfinder = null;
						if(dependsOnIt != null)
						{
							dependsOnIt.Complete();
						}
						return;
					}
					path = new List<Point>(pathfinder.path);
					pathDiagonals = new List<bool>(pathfinder.pathDiagonals);

					pathfinder = null;
					priority = MovePriority.low;
					TrimPathIndex();
				}
			}
			progress = 0f;
		}
		
		//->if distance is low -> one full path
		public ActionMoveTo(Unit unit, List<Point> injectedPathLong, Point start, Point goal)
		{
			// Takes a precomputed waypoint list without pathfinding; the copy is consumed from its
			// end, so it must be ordered goal-first, and Advance plans the first leg toward its
			// last entry.
			this.type = Type.moveTo;
			this.unit = unit;
			moveCost = 1f;
			this.destination = goal;
			this.destinationX = destination.x + SimRandom.Value01();
			this.destinationZ = destination.y + SimRandom.Value01();
			this.priority = MovePriority.low;
			this.dependsOnIt = null;
			this.avoidEnemy = false;
			this.attackMove = false;
			comingFrom = unit.point;
			limitSpeed = 0;
			progress = 0f;
			path = null;
			this.pathDiagonals = null;
			longPath = new List<Point>(injectedPathLong);
		}
		
		
		
		
		
		//for serialization
		public ActionMoveTo(Unit unit, int index)
		{
			// Fields are filled by deserialization; only the non-serialized moveCost needs a value
			// here.
			moveCost = 1f;
		}
		
		/// <summary>
		/// First unit ID whose pathfinding was skipped for lack of time; set only while still -1.
		/// </summary>
		[System.NonSerialized]
		public static int firstSkippedPF_ID = -1;
		/// <summary>
		/// Units with an ID below this value skip low-priority pathfinding while it is above -1.
		/// </summary>
		[System.NonSerialized]
		public static int skippedPF_IDcatchUp = -1;
		/// <summary>
		/// Each call plans a path if none exists, then steps tile by tile while the budget stepTime
		/// times speed, minus progress still owed, stays positive.
		/// </summary>
		public override void Advance(float stepTime)
		{
			//no moving for houses or what ever, has to be removed if wanted -> physics etc.
			if(unit.type != Unit.Type.rocket && unit.type != Unit.Type.spaceShuttle && !unit.GetBlueprint().isPerson && !unit.HasDriver()) /* if rocket is done, it should move to target */
			{
				// Units that cannot move on their own end the move at once.
				Complete();
				return;
			}
			UnitBlueprint.MovementType movementType = UnitManager.instance.blueprints[(int)unit.type].movementType;
			//->try get path -> if travel distance is long, create long path -> on advance, try refresh normal path from long path
			if(path == null && longPath != null && longPath.Count > 0)
			{
				// Deferral only applies to low-priority moves outside the focused area; focused
				// units always plan.
				if(priority == MovePriority.low && !SimManager.instance.sim.IsFocused(unit.point))
				{
					if(skippedPF_IDcatchUp > -1 && unit.ID < skippedPF_IDcatchUp)
					{
						return;
					}
					// Past 80% of the step's time budget, planning is postponed to a later
					// Advance.
					if(SimManager.instance.sim.stopwatch.ElapsedMilliseconds > Sim.maxSimTimeMiliSec * 0.8f)
					{
						if(firstSkippedPF_ID == -1)
						{
							firstSkippedPF_ID = unit.ID;
						}
						return;
					}
				}
				// Plans a short leg to the last waypoint; the waypoint is popped only after a path
				// is found.
				Pathfinder pathfinder = new Pathfinder(unit.point, longPath[longPath.Count - 1], movementType, avoidEnemy, 2048);
				// An unreachable waypoint ends both this action and the action depending on it.
				if(pathfinder.path.Count == 0)
				{
					pathfinder = null;
					if(dependsOnIt != null)
					{
						dependsOnIt.Complete();
					}
					Complete();
					return;
				}
				longPath.RemoveAt(longPath.Count - 1);
				path = new List<Point>(pathfinder.path);
				pathDiagonals = new List<bool>(pathfinder.pathDiagonals);
				pathfinder = null;
				TrimPathIndex();
			}
			// No path and no waypoints: this is the first planning of the trip.
			if(path == null)
			{
				if(priority == MovePriority.low && !SimManager.instance.sim.IsFocused(unit.point))
				{
					if(skippedPF_IDcatchUp > -1 && unit.ID < skippedPF_IDcatchUp)
					{
						return;
					}
					if(SimManager.instance.sim.stopwatch.ElapsedMilliseconds > Sim.maxSimTimeMiliSec * 0.8f)
					{
						if(firstSkippedPF_ID == -1)
						{
							firstSkippedPF_ID = unit.ID;
						}
						return;
					}
				}
				Pathfinder pathfinder = null;
				// Only trips under the distance threshold try a direct path; longer ones leave
				// pathfinder null and fall through to LongPathfinder.
				if(Point.Distance(unit.point, destination) < Area.areaSize * ActionMoveTo.SwitchToLongPathfinderThreshhold(movementType))
				{
					pathfinder = new Pathfinder(unit.point, destination, movementType, avoidEnemy, 2048);
				}
				if(pathfinder == null || pathfinder.path.Count == 0)
				{
					
					/* check if all area-connections are still up-to-date, if not pause pathfinding */
					if(!SimManager.instance.sim.areas.AllAreasRelinked())
					{
						/* try again next time */
						return;
					}
					// Search limit passed to LongPathfinder; water units get 20000.
					int longerPathCounterMax = 8000;
					if(movementType == UnitBlueprint.MovementType.water)
					{
						longerPathCounterMax = 20000;
					}
					LongPathfinder longPathfinder = new LongPathfinder(unit.point, destination, movementType, longerPathCounterMax);
					if(longPathfinder.longPath.Count == 0)
					{
						longPathfinder = null;
						pathfinder = null;
						if(dependsOnIt != null)
						{
							dependsOnIt.Complete();
						}
						Complete();
						return;
					}
					longPath = new List<Point>(longPathfinder.longPath);
					// The destination goes at index 0 so the last leg, planned once all area
					// waypoints are popped, targets the destination itself.
					longPath.Insert(0, destination);
					path = null;
					// Path stays null; the next Advance takes the waypoint branch and plans the
					// first leg.
					return;
				}
				path = new List<Point>(pathfinder.path);
				pathDiagonals = new List<bool>(pathfinder.pathDiagonals);
				pathfinder = null;
				TrimPathIndex();
			}
			float walkAmount = 1f;
			float limitSpeedUsed;
			if(limitSpeed > 0f)
			{
				limitSpeedUsed = limitSpeed; //hitting wall slowly, getting hurt, sandbus, man up/down stairs, tanks into forest
			}
			else
			{
				limitSpeedUsed = unit.Speed();
			}
			// progress is the cost already owed for the tile entered last step. Example: speed 2,
			// stepTime 0.5 and progress 0.3 give overhead 0.7, one straight tile of cost 1 leaves
			// -0.3, the loop ends and progress becomes 0.3.
			float overhead = stepTime * limitSpeedUsed - progress;
			while(overhead > 0f)
			{
				// A started fight action goes to the front of the queue and moving stops for this
				// step, keeping the path.
				if (attackMove && AttackMove())
				{
		    		break;
				}
				dontRunInEnemy = false;
				// Only units without ranged damage and either without melee damage or being a
				// vehicle check whether they would walk into enemies.
				if (attackMove && unit.RangedDamage(true) == 0 && (unit.MeleeDamage() == 0 || unit.GetBlueprint().isVehicle))
				{
					dontRunInEnemy = DontRunInEnemy();
				}
				if(!dontRunInEnemy)
				{
					// Popping the last element keeps pathIndex equal to path.Count - 1.
					pathIndex--;
					path.RemoveAt(path.Count - 1);
					pathDiagonals.RemoveAt(pathDiagonals.Count - 1);
				}
				if(longPath != null && longPath.Count > 0 && pathIndex < 10) //don't wait till 0, as it may have to fight on arrival and the path has to be recalculated
				{
					path.Clear();
					path = null;
					pathDiagonals.Clear();
					pathDiagonals = null;
					pathIndex = 0;
					return;
				}
				// Below zero means every tile of the current path has been walked.
				if(pathIndex < 0)
				{
					if(longPath != null)
					{
						// No waypoints left: the trip is over, so snap to the exact destination
						// and finish.
						if(longPath.Count == 0)
						{
							longPath = null;
							path.Clear();
							path = null;
							pathDiagonals.Clear();
							pathDiagonals = null;
							pathIndex = 0;
							unit.worldX = destinationX;
							unit.worldZ = destinationZ;
							unit.point = new Point((int)Mathf.Floor(destinationX), (int)Mathf.Floor(destinationZ));
							StickCrew();
							Complete();
							return;
						}
						path.Clear();
						path = null;
						pathDiagonals.Clear();
						pathDiagonals = null;
						pathIndex = 0;
						return;	
					}
					// Snaps to the float destination instead of the tile centre and finishes.
					unit.worldX = destinationX;
					unit.worldZ = destinationZ;
					unit.point = new Point((int)Mathf.Floor(destinationX), (int)Mathf.Floor(destinationZ)); 
					StickCrew();
					Complete();
					return;
				}
				// Units stand on tile centres, hence the 0.5 offset.
				unit.point = path[pathIndex];
				unit.worldX = path[pathIndex].x + 0.5f;
				unit.worldZ = path[pathIndex].y + 0.5f;
				if(movementType == UnitBlueprint.MovementType.air)
				{
					moveCost = 1f;
				}
				else
				{
					moveCost = Grid.MoveCost(path[pathIndex]);
					// Cost is capped, e.g. a tile cost of 8 is charged as 5.
					if(moveCost > 5)
					{
						moveCost = 5;
					}
				}
				// Seated crew must follow the vehicle after every tile change.
				StickCrew();
				if(pathDiagonals[pathIndex])
				{
					walkAmount = Pathfinder.diagonalLength;
				}
				else
				{
					walkAmount = 1f;
				}
				// Each tile charges its cost times step length, e.g. a diagonal onto cost 2 costs
				// 2 times Pathfinder.diagonalLength.
				overhead = overhead - moveCost * walkAmount;
			}
			// A negative remainder is stored as the positive amount owed next step.
			progress = -overhead;
		}

		/// <summary>
		/// Copies the vehicle's tile and world position onto every crew member that is seated.
		/// </summary>
		private void StickCrew()
		{
			if(unit.crew != null)
			{
				foreach(Unit u in unit.crew)
				{
					if(u.IsSeatedCrew())
					{
						u.point = unit.point;
						u.worldX = unit.worldX;
						u.worldZ = unit.worldZ;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true after inserting a fight action at the front of the unit's queue, which ends
		/// moving for this step.
		/// </summary>
		private bool AttackMove()
		{
			if(unit.type == Unit.Type.spaceShuttle || unit.type == Unit.Type.rocket)
			{
				return false;
			}
			// Melee units centre on their tile before fighting enemies around them.
			if(unit.MeleeDamage() > 0 && SimManager.instance.sim.horde.EnemyPresentAround(unit.point))
			{
				unit.worldX = unit.point.x + 0.5f;
				unit.worldZ = unit.point.y + 0.5f;
				unit.actions.Insert(0, new ActionFightMelee(unit));
				return true;
			}
			if(unit.RangedDamage(true) > 0)
			{
				if(path == null || path.Count == 0)
				{
					return false;
				}
				// Scans tiles ahead on the path with j from 1 up to below half the ranged range,
				// using j as the search radius, e.g. range 8 checks j 1, 2 and 3.
				for(int i = unit.RangedRange(), j = 1; j < i/2; j++) //range counts from goal backwards, best try from unit backwards
				{
					int pid = pathIndex - j;
					if(pid < 0)
					{
						break;
					}
					Point p;
					Giant g;
					// A found Giant gets a giant fight by ID; otherwise the ranged fight aims at
					// the found point.
					if(pid < path.Count && EnemyManager.instance.NearestEnemy(path[pathIndex - j], j, out p, out g))
					{
						if(g == null)
						{
							unit.actions.Insert(0, new ActionFightRanged(unit, p));
						}
						else
						{
							unit.actions.Insert(0, new ActionFightGiant(unit, g.ID));
						}
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// True when an enemy is within j of the path tile 2 or 3 steps ahead, checked nearest
		/// first.
		/// </summary>
		private bool DontRunInEnemy()
		{
			if(path == null || path.Count == 0)
			{
				return false;
			}
			for(int j = 2; j < 4; j++) //range counts from goal backwards, best try from unit backwards
			{
				int pid = pathIndex - j;
				if(pid < 0)
				{
					break;
				}
				Point p;
				Giant g;
				if(pid < path.Count && EnemyManager.instance.NearestEnemy(path[pathIndex - j], j, out p, out g))
				{
					return true;
				}
			}
			return false;
		}
		

		public override string InfoText()
		{
			if(attackMove)
			{
				return Localize.Translate("attack move");
			}
			return Localize.Translate("move");
		}
		
		/// <summary>
		/// Requires a non-empty path; sets pathIndex to the last element and places the unit on
		/// that tile's centre.
		/// </summary>
		private void TrimPathIndex()
		{
			pathIndex = path.Count - 1;
			unit.point = path[pathIndex];
			unit.worldX = path[pathIndex].x + 0.5f;
			unit.worldZ = path[pathIndex].y + 0.5f;
		}
		
		public override void AfterLoad()
		{
			// Caps loaded progress at the unit's speed, bounding the cost owed right after
			// loading.
			if(progress > unit.Speed())
			{
				progress = unit.Speed();
			}
			moveCost = 1f;
			base.AfterLoad();
		}
		
		/// <summary>
		/// Reaching the end is fatal for rockets and shuttles: rockets detonate at their tile,
		/// shuttles unload their crew; both take 100000 damage and are queued in unitsToKill.
		/// </summary>
		public override void Complete()
		{
			if(unit.type == Unit.Type.rocket)
			{
				SimManager.instance.sim.DetonateNuke(unit.point);
				unit.Hurt(100000);
				SimManager.instance.sim.unitsToKill.Add(unit);
			}
			if(unit.type == Unit.Type.spaceShuttle)
			{
				// Crew members are collected into a separate list and StepOut is called only after
				// every member has exited.
				List<Unit> crewStepOut = new List<Unit>();
				for(int j = unit.crew.Count - 1; j >= 0; j--)
				{
					crewStepOut.Add(unit.crew[j]);
					unit.crew[j].point = unit.point;
					unit.crew[j].ExitVehicle();
				}
				foreach(Unit u in crewStepOut)
				{
					u.StepOut(true);
				}
				crewStepOut.Clear();
				crewStepOut = null;
				unit.Hurt(100000);
				SimManager.instance.sim.unitsToKill.Add(unit);
			}
			base.Complete();
		}
	}
}
