/*
 * Drives a computer-controlled car along a chain of waypoints and sets the car's steering,
 * throttle, brake, clutch, gear and ignition. Each physics tick, FixedUpdate reads the speed and
 * calls Ai. Ai locates the car on the target line, picks a look-ahead target, scans the other
 * drivers, decides and runs overtakes, steers, derives a desired speed and applies pedals. The
 * Mode setter sets up the car's controls for each mode, and Reset mode moves the car back onto the
 * track behind traffic. SetWaypoints must run before driving, because it fills the waypoint and
 * target-point lists that every later step indexes.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.SurfaceMapLegacy;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{

	public class CarAI : MonoBehaviour
	{
		/// <summary>
		/// Static, so shared by every instance; it scales the clearance ResetCar demands behind the
		/// reset spot. For example, 0.5 turns the 150 and 250 windows into 75 and 125.
		/// </summary>
		public static float resetDistanceFactor=1f;
		/// <summary>
		/// When true, and the car is not overtaking on a non-STAGE track, SteerCar pulls toward the
		/// line between the previous and the active waypoint, and SetSpeed trims throttle by the
		/// offset from that line.
		/// </summary>
		public bool enableWPCorrection = true;
		/// <summary>
		/// Reused every tick by SetActiveWaypoint: it holds the car front projected onto the target
		/// line and the start index of the nearest segment. SetMovingWaypoint measures its
		/// look-ahead from this projected point.
		/// </summary>
		private CarAI.CarPosition carPosition;
		private Vector3 wpLinePos;
		/// <summary>
		/// Signed offset from the previous-to-active waypoint line, recomputed by SteerCar only
		/// when no side-car correction applies; otherwise it keeps its last value. SetSpeed reads
		/// it for its throttle cut and slide checks.
		/// </summary>
		private float sideDistFromWP;
		public CarLogic car;
		public bool emergency;
		public float speed;
		public float prevSpeed;
		/// <summary>
		/// Written by CalculateDesiredSpeed, or lowered by MatchingSpeed when following. 600 works
		/// as the no-limit value: OnEnable starts it there and every clamp tops out at 600.
		/// </summary>
		public float desiredSpeed;
		public float wpSpeed;
		/// <summary>
		/// Reused by two steps: CheckOpponents writes the straight-line distance to the nearest car
		/// ahead, then CalculateDesiredSpeed overwrites it with the track distance to the next
		/// brakepoint, or 0. SetSpeed sees only the later value.
		/// </summary>
		public float freeDistance;
		public float brakingDistance;
		/// <summary>
		/// Mirrors of the last pedal values SetSpeed gave the car. The braking and part-throttle
		/// branches lerp from these, so their outputs carry over from tick to tick.
		/// </summary>
		public float acceleration;
		public float brake;
		/// <summary>
		/// Stays 0 while both axles slide within their limits; otherwise it is the ratio of limit
		/// to actual slide, in (0,1], averaged when both axles exceed.
		/// </summary>
		private float slide;
		public AIWaypoint activeWaypoint;
		private AIWaypoint previousActiveWaypoint;
		private Vector3 activeWPPos;
		private Vector3 prevWPPos;
		private AIMode oldmode;
		public Vector3 targetWPPos;
		public Vector3 targetPointPos;
		private Vector3 prevTargetPoint;
		/// <summary>
		/// Range, along the track, in which CheckOpponents looks for cars: min(3 ×
		/// distanceToMovingWP, 50), lengthened for a slow car just beyond it. It is also the upper
		/// end of safeOvertakeDistance.
		/// </summary>
		private float lookForwardDistance;
		private float safeOvertakeDistance;
		private float minOvertakeDistance;
		/// <summary>
		/// Track length along the midline; GetMidDistanceFrom adds it to wrap gaps on a circuit.
		/// </summary>
		private float maxPositionOnTrack;
		public Driver opponentToOvertake;
		private CarLogic opponentCar;
		public CarAI opponentAI;
		/// <summary>
		/// Makes SetMovingWaypoint recompute the target point on the next tick even if the car has
		/// not yet come within the look-ahead distance of the last one.
		/// </summary>
		private bool forceCalcMovingWP;
		public Driver opponentFW;
		private Driver opponentOnSide;
		private bool overtakeInProgress;
		public bool overtakeWait;
		public bool followMode;
		/// <summary>
		/// Side the last overtake decision chose: −1 left, +1 right, 0 none. OvertakeDecision reads
		/// it so that the chosen side sticks across ticks instead of flipping.
		/// </summary>
		public int lastForcedSide;
		private List<Tire> tires;
		private Race race;
		private float actualTireStiffness;
		/// <summary>
		/// Counts ticks in which Ai sees the car stalled, flipped or airborne; it is cleared only
		/// when that triggers a reset.
		/// </summary>
		private int stuckCount;
		private Steering steering;
		private GearBox gBox;
		private Driver driver;
		private bool opponentToCloseFW;
		private bool opponentToCloseSW;
		private bool isFrontWheelDrive;
		/// <summary>
		/// Next waypoint whose speed limit CalculateDesiredSpeed brakes for; SetActiveWaypoint
		/// starts it and moves it on once the car passes it.
		/// </summary>
		private AIWaypoint nextBrakepoint;
		/// <summary>
		/// Speed SetSpeed aims for: desiredSpeed raised to at least minRequiredSpeed, except in
		/// Taxi mode where it is used as is.
		/// </summary>
		public float targetSpeed;
		private float oppRealCarWidth;
		/// <summary>
		/// Set by CheckOpponents for the nearest car ahead in this lane: absolute side offset,
		/// signed side offset (positive when that car is to this car's right, per GetSideDistance),
		/// and gap along the track.
		/// </summary>
		private float opponentDistSW;
		private float opponentDistSWSign;
		private float opponentDistFW;
		/// <summary>
		/// True only while an overtake is being driven, not while it waits behind; other drivers'
		/// Overtaking reads this to wait in curves.
		/// </summary>
		public bool IsOvertaking
		{
			get
			{
				return this.overtakeInProgress && !this.overtakeWait;
			}
		}

		/// <summary>
		/// Assigning a mode resets the car's controls for that mode, stores it and passes it to the
		/// car as an internal command. Nothing happens, not even storing the value, while car is
		/// null.
		/// </summary>
		public AIMode Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				if (this.car != null)
				{
					this.car.hornSwitch = false;
					// driver is picked up only here, so Ai does nothing until the first assignment
					// through this setter.
					this.driver = this.car.Driver;
					// Non-player cars turn their lights on whenever the time of day is anything
					// but DAY.
					if (this.driver != null && !this.driver.isPlayer)
					{
						if (GM.Instance.TimeOfDay != GM.TimeOfDayEnum.DAY)
						{
							this.car.lightSwitch = true;
						}
						else
						{
							this.car.lightSwitch = false;
						}
					}
					switch (value)
					{
					// Ready holds the car on the grid with locked brakes and clutch 1 and clears
					// all overtake state. Auto-shifting cars sit in gear 2 with 0.3 throttle so
					// Revving can hold revs; the player's own car stays in gear 1 with no
					// throttle.
					case AIMode.Ready:
						this.opponentToOvertake = null;
						this.opponentCar = null;
						this.opponentAI = null;
						this.opponentFW = null;
						this.opponentOnSide = null;
						this.overtakeInProgress = false;
						this.overtakeWait = false;
						this.followMode = false;
						this.lastTargetIndex = -1;
						this.nextBrakepoint = null;
						this.car.brakeLock = true;
						this.car.RemoveForces();
						if (VFactory.useAutoClutch || car.AiMode != AIMode.Player || (car.AiMode == AIMode.Player && car.Driver.AutoShifter))
						{
							this.car.Gear = 2;
						}
						this.car.handbrake = 0f;
						this.car.acceleration = 0.3f;
						this.car.SteerAngle = 0f;
						this.car.clutch = 1f;
						this.isFrontWheelDrive = this.car.IsFrontWheelDrive;
						// Half a metre is added to each size as a margin for all spacing checks;
						// until the first Ready, the defaults 3.5 and 6.5 apply.
						this.carWidth = this.car.width + 0.5f;
						this.carLength = this.car.length + 0.5f;
						if (this.car == GM.Instance.Player.car)
						{
							this.car.acceleration = 0f;
							this.car.Gear = 1;
							this.car.ShiftAllowed = true;
						}
						this.forceCalcMovingWP = true;
						this.distanceToMovingWP = 0f;
						this.prevTargetPoint = Vector3.zero;
						this.targetPointPos = Vector3.zero;
						this.targetWPPos = Vector3.zero;
						this.SetActiveWaypoint();
						// The player's engine starts at once; AI engines start after a random
						// delay in [0,1], so a grid does not fire up in the same tick.
						if (!this.car.Ignition)
						{
							if (this.driver.isPlayer)
							{
								this.car.Ignition = true;
							}
							else
							{
								this.car.DelayedIgnition(UnityEngine.Random.Range(0f, 1f));
							}
						}
						if (this.race == null)
						{
							this.race = RaceManager.Instance.Race;
						}
						if (this.race != null)
						{
							this.maxPositionOnTrack = this.race.MaxPositionOnTrack;
							// laneWidth is half of 90% of the track width, measured from the
							// midline. For example, a track width of 10 gives 4.5. A width of 0
							// keeps the previous value, 3 by default.
							if (this.race.trackWidth > 0f)
							{
								this.laneWidth = this.race.trackWidth * 0.9f / 2f;
							}
							this.freeLaneWidth = this.laneWidth;
						}
						break;
					// Driving modes clear opponent and overtake state, release the brakes and
					// force the next target point to be recomputed.
					case AIMode.Player:
					case AIMode.Race:
					case AIMode.Taxi:
						this.emergency = false;
						this.opponentToOvertake = null;
						this.opponentCar = null;
						this.opponentAI = null;
						this.overtakeWait = false;
						this.overtakeInProgress = false;
						this.followMode = false;
						this.opponentFW = null;
						this.opponentOnSide = null;
						this.lastTargetIndex = -1;
						this.forceCalcMovingWP = true;
						this.distanceToMovingWP = 0f;
						this.car.handbrake = 0f;
						this.car.brakeLock = false;
						this.car.brake = 0f;
						this.car.clutch = 0f;
						this.car.ShiftAllowed = true;
						this.car.SteerAngle = 0f;
						this.prevTargetPoint = Vector3.zero;
						this.targetPointPos = Vector3.zero;
						this.targetWPPos = Vector3.zero;
						// An engine that is on but not in its Idle state is switched off here and
						// then back on just below.
						if (this.car.motor != null && this.car.motor.state != MotorState.Idle && this.car.Ignition)
						{
							this.car.Ignition = false;
						}
						if (!this.car.Ignition)
						{
							this.car.Ignition = true;
						}
						// AI drivers get the light PitWork top-up (fluids and tires) whenever they
						// start driving.
						if (!this.driver.isPlayer)
						{
							this.PitWork(false);
						}
						this.SetActiveWaypoint();
						this.GetTires();
						break;
					// Stop parks the car on the handbrake in gear 1 with ignition off and shifting
					// blocked.
					case AIMode.Stop:
						this.opponentToOvertake = null;
						this.opponentFW = null;
						this.opponentOnSide = null;
						this.overtakeInProgress = false;
						this.overtakeWait = false;
						this.followMode = false;
						this.car.Gear = 1;
						this.car.clutch = 0f;
						this.car.RemoveForces();
						this.car.handbrake = 1f;
						this.car.brake = 0f;
						this.car.brakeLock = true;
						this.car.acceleration = 0f;
						this.car.ShiftAllowed = false;
						this.car.Ignition = false;
						this.car.SteerAngle = 0f;
						break;
					case AIMode.Finish:
						this.car.acceleration = 0f;
						this.car.handbrake = 0f;
						this.car.brakeLock = false;
						this.car.brake = 0f;
						this.car.clutch = 0f;
						this.car.ShiftAllowed = true;
						this.GetTires();
						break;
					// Reset clears overtaking. During a race where the player may not reset, a
					// player request returns early, so the mode does not change.
					case AIMode.Reset:
						this.opponentToOvertake = null;
						this.opponentFW = null;
						this.opponentOnSide = null;
						this.overtakeInProgress = false;
						this.overtakeWait = false;
						this.followMode = false;
						if (RaceManager.Instance.IsRacing && this.driver == GM.Instance.Player)
						{
							this.race = RaceManager.Instance.Race;
							if (!this.race.playerResetAllowed)
							{
								return;
							}
						}
						// oldmode is saved only when entering Reset from another mode, so repeated
						// Reset requests keep the mode ResetCar should return to.
						if (this.mode != AIMode.Reset)
						{
							this.oldmode = this.mode;
						}
						break;
					case AIMode.Parking:
						this.car.SteerAngle = 0f;
						this.car.handbrake = 1f;
						this.car.brakeLock = true;
						this.car.brake = 0f;
						this.car.acceleration = 0f;
						this.car.Gear = 1;
						this.car.Ignition = false;
						this.car.lightSwitch = false;
						break;
					case AIMode.TowWait:
						this.car.RemoveForces();
						this.car.SteerAngle = 0f;
						this.car.brakeLock = false;
						this.car.handbrake = 1f;
						this.car.brake = 0f;
						this.car.acceleration = 0f;
						this.car.Gear = 1;
						this.car.Ignition = false;
						this.car.lightSwitch = false;
						break;
					case AIMode.Towed:
						this.car.RemoveForces();
						this.car.Ignition = false;
						this.car.lightSwitch = false;
						this.car.handbrake = 0f;
						this.car.brakeLock = false;
						this.car.clutch = 0f;
						this.car.Gear = 1;
						this.car.acceleration = 0f;
						this.car.SteerAngle = 0f;
						break;
					case AIMode.TowPullIn:
						// Without a tow with a hook to pull on, the setter recursively switches to
						// Player, empties the tow and returns, so TowPullIn is never stored.
						if (this.car.tow == null || this.car.tow.othercar == null || this.car.tow.othercar.hookJoint == null)
						{
							this.Mode = AIMode.Player;
							if (this.car.tow != null)
							{
								this.car.tow.CurrentState = Tow.State.EMPTY;
							}
							return;
						}
						this.car.brake = 0f;
						this.car.brakeLock = false;
						this.car.handbrake = 1f;
						this.car.Gear = 1;
						this.car.tow.CurrentState = Tow.State.PULL_IN;
						break;
					case AIMode.TowRelease:
						if (this.car.tow == null || this.car.tow.othercar == null || this.car.tow.othercar.hookJoint == null)
						{
							this.Mode = AIMode.Player;
							if (this.car.tow != null)
							{
								this.car.tow.CurrentState = Tow.State.EMPTY;
							}
							return;
						}
						this.car.handbrake = 1f;
						this.car.Gear = 1;
						this.car.tow.CurrentState = Tow.State.RELEASE;
						break;
					}
					// The mode is stored only after the per-mode set-up; the early returns above
					// therefore leave the previous mode in place.
					this.mode = value;
					this.car.Event(UpdateCommand.InternalCommand, 10f, (int)this.mode, VComponent.All, SubSystem.None);
				}
			}
		}

		/// <summary>
		/// Starts in Parking by writing the field directly, bypassing the setter, so FixedUpdate
		/// holds the car still until a mode is assigned.
		/// </summary>
		public void Awake()
		{
			this.waypointList = new List<AIWaypoint>();
			this.targetPointList = new List<Vector3>();
			this.car = base.gameObject.GetComponent<CarLogic>();
			this.race = RaceManager.Instance.Race;
			this.carPosition = new CarAI.CarPosition();
			this.mode = AIMode.Parking;
		}

		/// <summary>
		/// Subscribes to game and race events and fetches the Steering and GearBox parts.
		/// FixedUpdate does nothing while steering is null.
		/// </summary>
		public void OnEnable()
		{
			GM.OnGameEvent += this.ProcessGameEvent;
			GM.OnRaceEvent+=this.ProcessRaceEvent;;
			if (this.car != null)
			{
				this.car.brake = 1f;
				this.steering = (Steering)this.car.Get("Steering", "Root");
				this.gBox = (GearBox)this.car.Get("GearBox", "Root");
				this.isFrontWheelDrive = this.car.IsFrontWheelDrive;
				this.desiredSpeed = 600f;
			}
		}

		/// <summary>
		/// Unsubscribes so that a disabled component is no longer called by the static events.
		/// </summary>
		public void OnDisable()
		{
			GM.OnRaceEvent-=this.ProcessRaceEvent;;
			GM.OnGameEvent -= this.ProcessGameEvent;
		}

		/// <summary>
		/// Collects the tires at the four suspension mounts, skipping any mount without one. Ai
		/// averages their sideways stiffness; this runs on entering Player, Race, Taxi or Finish.
		/// </summary>
		private void GetTires()
		{
			string[] mountGuids = new string[]
			{
				"SuspensionMountFL",
				"SuspensionMountFR",
				"SuspensionMountRL",
				"SuspensionMountRR"
			};
			this.tires = new List<Tire>();
			string[] guids = mountGuids;
			for (int i = 0; i < guids.Length; i++)
			{
				string guid = guids[i];
				if (this.car == null)
				{
					break;
				}
				Tire tire = (Tire)this.car.Get("Tire", guid);
				if (tire != null)
				{
					this.tires.Add(tire);
				}
			}
		}

		private void LogWaypoints()
		{
			if (this.waypointList != null && this.waypointList.Count > 0)
			{
				foreach (AIWaypoint waypoint in this.waypointList)
				{
				}
			}
		}

		/// <summary>
		/// Loads the AIWaypoint children of wpList in hierarchy order and numbers them by list
		/// position. For each one it computes the track position and midline offset and links
		/// nextBrakepoint, then builds the target points. Without a race, it returns before
		/// changing anything.
		/// </summary>
		public void SetWaypoints(GameObject wpList)
		{
			if (this.race == null)
			{
				this.race = RaceManager.Instance.Race;
			}
			if (this.race == null)
			{
				return;
			}
			this.waypointList.Clear();
			if (wpList != null)
			{
				foreach (Transform child in wpList.transform)
				{
					AIWaypoint childWaypoint = child.gameObject.GetComponent<AIWaypoint>();
					if (childWaypoint != null && this.waypointList != null)
					{
						childWaypoint.index = this.waypointList.Count;
						this.waypointList.Add(childWaypoint);
					}
				}
				for (int i = 0; i < this.waypointList.Count; i++)
				{
					AIWaypoint waypoint = this.waypointList[i];
					// On a circuit the search wraps a whole lap; otherwise it stops at the last
					// waypoint. For example, with 10 waypoints and i = 7, a circuit checks 7, 8,
					// 9, 0…6, while a stage checks 7, 8, 9. j = 0 is the waypoint itself and is
					// skipped.
					int searchCount = (this.race.trackType == TrackType.CIRCUIT) ? this.waypointList.Count : (this.waypointList.Count - i);
					float distanceFromMidline = 0f;
					waypoint.positionOnTrack = this.GetPositionOnTrack(waypoint.transform.position, ref distanceFromMidline);
					waypoint.distanceFromMidline = distanceFromMidline;
					for (int j = 0; j < searchCount; j++)
					{
						AIWaypoint candidate = this.waypointList[(j + i) % this.waypointList.Count];
						// Only waypoints with a speed above −1 can serve as brakepoints.
						if (candidate != null && candidate.speed > -1f && candidate != waypoint)
						{
							waypoint.nextBrakepoint = candidate;
							break;
						}
					}
				}
			}
			this.SetTargetpoints();
		}

		/// <summary>
		/// Finds the nearest midline segment in the horizontal plane by squared distance, adding
		/// the closing segment on a circuit. It returns the segment start's cumulative distance
		/// plus the distance along the segment. The side offset is signed by a 2D cross product:
		/// positive to the left of the segment direction. With no midline it returns 0 and leaves
		/// distanceFromMidline unchanged.
		/// </summary>
		public float GetPositionOnTrack(Vector3 position, ref float distanceFromMidline)
		{
			if (this.car != null && this.car.Driver.Midline != null && this.car.Driver.Midline.Length != 0)
			{
				Midpoint[] midline = this.car.Driver.Midline;
				float nearestSqrDistance = 3.40282347E+38f;
				int nearestIndex = -1;
				int midpointCount = midline.Length;
				Vector3 segmentStart = midline[0].position;
				for (int i = 0; i < midpointCount - 1; i++)
				{
					Vector3 segmentEnd = midline[i + 1].position;
					float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, position.x, position.z);
					if (sqrDistance < nearestSqrDistance)
					{
						nearestSqrDistance = sqrDistance;
						nearestIndex = i;
					}
					segmentStart = segmentEnd;
				}
				if (this.driver.trackType == TrackType.CIRCUIT)
				{
					segmentStart = midline[midpointCount - 1].position;
					Vector3 segmentEnd = midline[0].position;
					float closingSqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, position.x, position.z);
					if (closingSqrDistance < nearestSqrDistance)
					{
						nearestSqrDistance = closingSqrDistance;
						nearestIndex = midpointCount - 1;
					}
				}
				Vector3 midlinePoint = Vector3.zero;
				Vector3 nearestStart = midline[nearestIndex].position;
				// On a circuit the closing segment's end wraps to midpoint 0.
				int nextIndex = (nearestIndex == midpointCount - 1) ? 0 : (nearestIndex + 1);
				Vector3 nearestEnd = midline[nextIndex].position;
				nearestStart.y = 0f;
				nearestEnd.y = 0f;
				position.y = 0f;
				// Heights are zeroed first, so the projection written to midlinePoint and both
				// distances below are horizontal only.
				CarLogic.getMidlinePosition(nearestStart, nearestEnd, position, ref midlinePoint);
				distanceFromMidline = Vector2.Distance(new Vector2(midlinePoint.x, midlinePoint.z), new Vector2(position.x, position.z)) * Mathf.Sign((nearestEnd.x - nearestStart.x) * (position.z - nearestStart.z) - (nearestEnd.z - nearestStart.z) * (position.x - nearestStart.x));
				return midline[nearestIndex].distance + Vector3.Distance(nearestStart, midlinePoint);
			}
			return 0f;
		}

		/// <summary>
		/// Snaps every waypoint to the ground to form the target line, one point per waypoint with
		/// matching indices, and restarts at the first waypoint.
		/// </summary>
		public void SetTargetpoints()
		{
			this.targetPointList.Clear();
			if (this.targetPointList != null && this.waypointList.Count > 0)
			{
				for (int i = 0; i < this.waypointList.Count; i++)
				{
					AIWaypoint waypoint = this.waypointList[i];
					this.targetPointList.Add(TerrainTools.GetGroundPosition(waypoint.transform.position));
				}
				this.activeWaypoint = ((this.waypointList.Count > 0) ? this.waypointList[0] : null);
			}
		}

		/// <summary>
		/// Skips everything until the car and steering exist. An uninitialised or parked car is
		/// held with locked brakes, no throttle and ignition off.
		/// </summary>
		private void FixedUpdate()
		{
			if (this.car == null || this.steering == null)
			{
				return;
			}
			if (!this.car.Inited || this.car.AiMode == AIMode.Parking)
			{
				this.car.brakeLock = true;
				this.car.acceleration = 0f;
				if (this.car.Ignition)
				{
					this.car.Ignition = false;
				}
				this.speed = 0f;
				return;
			}
			// Negative (reverse) speed counts as 0 for all AI decisions.
			this.speed = Mathf.Max(0f, this.car.speed);
			this.prevSpeed = this.speed;
			this.Ai();
		}

		/// <summary>
		/// Runs one AI tick. The order matters: SetMovingWaypoint fixes lookForwardDistance before
		/// CheckOpponents uses it. CheckOpponents fills the opponent fields that OvertakeDecision
		/// and Overtaking read. Overtaking may replace the target SteerCar aims at, and
		/// CalculateDesiredSpeed feeds SetSpeed.
		/// </summary>
		private void Ai()
		{
			if (this.driver == null || this.Mode == AIMode.Stop || this.Mode == AIMode.Player || this.Mode == AIMode.TowWait || this.Mode == AIMode.Towed)
			{
				return;
			}
			this.SetActiveWaypoint();
			if (this.activeWaypoint != null)
			{
				// freeLaneWidth is the room between the car and one track edge: laneWidth + offset
				// in left curves, laneWidth − offset in right curves, and on straights the edge
				// the car's offset sign points to. For example, laneWidth 4.5 with offset −3 on a
				// straight gives 1.5.
				if (this.activeWaypoint.leftCurve)
				{
					this.freeLaneWidth = this.laneWidth + this.driver.distanceFromMidline;
				}
				else if (this.activeWaypoint.rightCurve)
				{
					this.freeLaneWidth = this.laneWidth - this.driver.distanceFromMidline;
				}
				else if (this.driver.distanceFromMidline < 0f)
				{
					this.freeLaneWidth = this.laneWidth + this.driver.distanceFromMidline;
				}
				else
				{
					this.freeLaneWidth = this.laneWidth - this.driver.distanceFromMidline;
				}
			}
			this.driver.blockedLeft = false;
			this.driver.blockedRight = false;
			this.emergency = false;
			this.steer = true;
			// Per mode: Reset runs ResetCar and stops. Ready holds clutch and brake and either
			// restarts the engine or revs. Finish restarts a dead engine and keeps driving. Race
			// and Taxi restart a stalled auto-shifting car in gear 1. The tow modes animate the
			// tow and return to Player once it reaches TOWING or EMPTY.
			AIMode mode = this.mode;
			if (mode != AIMode.Reset)
			{
				if (mode != AIMode.Ready)
				{
					if (mode != AIMode.Finish)
					{
						if (mode != AIMode.Race && mode != AIMode.Taxi)
						{
							if (mode == AIMode.Stop)
							{
								this.car.handbrake = 1f;
								return;
							}
							if (mode == AIMode.TowPullIn || mode == AIMode.TowRelease)
							{
								if (this.car.tow == null)
								{
									this.Mode = AIMode.Player;
									return;
								}
								this.car.tow.Animate();
								if (this.car.tow.CurrentState == Tow.State.TOWING || this.car.tow.CurrentState == Tow.State.EMPTY)
								{
									this.Mode = AIMode.Player;
								}
								return;
							}
						}
						else
						{
							if ((!this.car.Ignition || !this.car.IsMotorRunning) && (VFactory.useAutoClutch || car.AiMode != AIMode.Player || (car.AiMode == AIMode.Player && car.Driver.AutoShifter)))
							{
								this.car.Gear = 1;
								this.brake = 1f;
								this.car.DelayedIgnition(0.3f);
							}
						}
					}
					else if (!this.car.Ignition)
					{
						this.car.DelayedIgnition(0.3f);
					}
				}
				else
				{
					this.car.clutch = 1f;
					this.car.brake = 1f;
					if (!this.car.Ignition || !this.car.IsMotorRunning)
					{
						this.brake = 1f;
						this.car.DelayedIgnition(0.3f);
					}
					else
					{
						this.Revving();
					}
					return;
				}
			}
			else
			{
				this.ResetCar();
				return;
			}
			if (this.tires != null)
			{
				this.actualTireStiffness = 0f;
				foreach (Tire tire in this.tires)
				{
					this.actualTireStiffness += tire.WheelC.sidewaysFriction.stiffness;
				}
				this.actualTireStiffness /= (float)this.tires.Count;
			}
			this.SetMovingWaypoint();
			this.CheckOpponents();
			if (this.activeWaypoint != null)
			{
				this.driver.leftCurve = this.activeWaypoint.leftCurve;
				this.driver.rightCurve = this.activeWaypoint.rightCurve;
				this.driver.noOvertake = this.activeWaypoint.noOvertake;
				this.activeWPPos = this.activeWaypoint.transform.position;
				// The previous waypoint is the one before the active one, clamped to index 0, so
				// at the first waypoint both points coincide.
				int previousIndex = (this.activeWaypoint.index >= this.waypointList.Count) ? 0 : (this.activeWaypoint.index - 1);
				previousIndex = ((previousIndex < 0) ? 0 : previousIndex);
				this.prevWPPos = this.waypointList[previousIndex].transform.position;
			}
			// Overtake flags are cleared every tick and rebuilt only by OvertakeDecision, so a
			// side is never kept from an earlier tick except through lastForcedSide.
			this.driver.overtakeLeft = false;
			this.driver.overtakeRight = false;
			this.driver.canOvertakeLeft = false;
			this.driver.canOvertakeRight = false;
			this.overtakeWait = false;
			this.OvertakeDecision();
			if (this.overtakeInProgress)
			{
				this.Overtaking();
				// Overtaking has replaced the target point, so the next tick must recompute the
				// lane target instead of waiting to come within range of it.
				this.forceCalcMovingWP = true;
			}
			if (this.steer)
			{
				this.SteerCar();
			}
			this.CalculateDesiredSpeed();
			// Throttle is cut while a shift is in progress or the brake is above 0.5; otherwise
			// the clutch is engaged unless launch control is active. SetSpeed may still change
			// both afterwards.
			if (this.gBox && this.gBox.Shifting)
			{
				this.car.acceleration = 0f;
			}
			else if (this.brake > 0.5f)
			{
				this.car.acceleration = 0f;
			}
			else if (!this.car.isLaunchControl)
			{
				this.car.clutch = 0f;
			}
			this.SetSpeed();
			// A tick counts as stuck when the car is slower than 5 with throttle applied, upside
			// down, or airborne and slow. Because the comparison uses the old count, the reset
			// fires on the 302nd such tick. The count is not cleared when the car recovers, so
			// those ticks need not be consecutive.
			if (this.speed < 5f && this.car.acceleration > 0f || this.car.IsUpside || (!this.car.IsGrounded && this.speed < 5f))
			{
				AIMode currentMode = this.mode;
				if (currentMode != AIMode.Stop && currentMode != AIMode.Reset && currentMode != AIMode.Finish && this.stuckCount++ > this.resetStuckCount)
				{
					this.stuckCount = 0;
					this.Mode = AIMode.Reset;
				}
			}
		}

		/// <summary>
		/// Returns the track distance from this driver forward to a position. Gaps below −carLength
		/// wrap by a lap, so a car just behind reads slightly negative while one far behind reads
		/// as nearly a lap ahead. For example, with a lap of 3000, own position 2950 and object 20:
		/// −2930 becomes 70.
		/// </summary>
		public float GetMidDistanceFrom(float objectPositionOnTrack)
		{
			float ownPositionOnTrack = this.driver.positionOnTrack;
			float distanceAhead = objectPositionOnTrack - ownPositionOnTrack;
			if (distanceAhead < -this.carLength)
			{
				distanceAhead = this.maxPositionOnTrack + distanceAhead;
			}
			return distanceAhead;
		}

		/// <summary>
		/// Moves the car back onto the track beside its midline point, but only when no moving car
		/// is close behind. Otherwise an AI returns to its previous mode, while the player stays in
		/// Reset and retries every tick. Without a race or midline it only levels the car where it
		/// stands. It then repairs the car and restores the saved mode.
		/// </summary>
		private void ResetCar()
		{
			if (this.race == null)
			{
				this.race = RaceManager.Instance.Race;
			}
			if (this.car.tow != null && this.car.towing)
			{
				this.car.tow.ReleaseCar();
			}
			if (this.race != null && this.driver != null && this.driver.Midline != null && this.driver.Midline.Length != 0)
			{
				bool resetIsSafe = true;
				float nearestDistanceBehind = 3.40282347E+38f;
				for (int i = 0; i < this.race.drivers.Count; i++)
				{
					Driver otherDriver = this.race.drivers[i];
					if (otherDriver != null && otherDriver.car != null && otherDriver != this.driver)
					{
						// Negated, so positive means the other car is behind.
						float distanceBehind = -this.GetMidDistanceFrom(otherDriver.positionOnTrack);
						// Clearance behind is 250 when the other car is the player, otherwise 150,
						// times resetDistanceFactor, and cut to 30% when this car is the player.
						// For example, a player resetting ahead of an AI needs 45.
						float safeDistance = (otherDriver.car.Driver.isPlayer ? 250f : 150f) * resetDistanceFactor;
						safeDistance *= (this.driver.isPlayer ? 0.3f : 1f);
						// Only cars from slightly ahead (−carLength) to the clearance behind, and
						// moving faster than 20, block the reset.
						if (distanceBehind > -this.carLength && distanceBehind < safeDistance && otherDriver.car.speed > 20f)
						{
							nearestDistanceBehind = ((distanceBehind < nearestDistanceBehind) ? distanceBehind : nearestDistanceBehind);
							resetIsSafe = false;
						}
					}
				}
				if (!resetIsSafe)
				{
					if (!this.driver.isPlayer)
					{
						this.Mode = this.oldmode;
					}
					return;
				}
				// The spot is offset from the midline point along overtakeNormal by laneWidth −
				// carWidth; for example, 4.5 − 2.3 puts the car 2.2 from the midline.
				Vector3 laneOffset = this.driver.overtakeNormal * (this.laneWidth - this.carWidth * 1f);
				Vector3 lanePosition = this.driver.positionOnMidline + laneOffset;
				Vector3 position = lanePosition;
				bool spotIsFree = false;
				// stepBack is one car length along the offset lane toward the next midpoint. The
				// first try sits half a length behind the spot, and each clash with a car closer
				// than 1.5 × carLength moves the spot back by another length.
				Vector3 stepBack = (this.driver.nextMidPoint + laneOffset - lanePosition).normalized * this.car.length;
				position -= stepBack / 2f;
				// a car whose front is past a corner of the midline stands on its next midpoint: no direction to step back in
				while (!spotIsFree && stepBack != Vector3.zero)
				{
					spotIsFree = true;
					foreach (Driver otherDriver in this.race.drivers)
					{
						if (otherDriver != this.driver && otherDriver != null && otherDriver.car != null)
						{
							if ((otherDriver.car.transform.position - position).magnitude < this.carLength * 1.5f)
							{
								position -= stepBack;
								spotIsFree = false;
								break;
							}
						}
					}
				}
				// The car faces along overtakeNormal turned 90° in the horizontal plane, with no
				// pitch or roll.
				Quaternion rotation = Quaternion.LookRotation(new Vector3(this.driver.overtakeNormal.z, 0f, -this.driver.overtakeNormal.x));
				this.car.SetPosition(position, rotation, 0f);
			}
			else
			{
				// Without a race or midline, the car keeps its position and heading but loses
				// pitch and roll.
				this.car.SetPosition(base.transform.position, Quaternion.Euler(0f, base.transform.rotation.eulerAngles.y, 0f), 0f);
			}
			this.FixCar();
			// Assigning the saved mode reruns its set-up in the setter, which also clears the
			// Reset state.
			this.Mode = this.oldmode;
		}

		/// <summary>
		/// Holds an AI car's revs on the grid: clutch held, gear 2, and throttle switched fully on
		/// below the motor's BestRPM and off above it. The player's car is left alone.
		/// </summary>
		private void Revving()
		{
			if (!this.driver.isPlayer)
			{
				this.car.clutch = 1f;
				if (this.car.Gear != 2)
				{
					this.car.Gear = 2;
				}
				this.car.acceleration = ((this.car.motor != null && this.car.motor.RPM < this.car.motor.BestRPM) ? 1 : 0);
			}
		}

		/// <summary>
		/// Projects the car front onto the target line. The active waypoint is the one after the
		/// nearest segment start, and the previous one is before it; a circuit wraps at both ends,
		/// while otherwise the first waypoint is its own predecessor. It also picks the first
		/// nextBrakepoint or moves it on.
		/// </summary>
		private void SetActiveWaypoint()
		{
			if (this.race == null || this.carPosition == null || this.driver == null || this.car == null || this.targetPointList == null || this.targetPointList.Count == 0)
			{
				return;
			}
			this.FindCarPositionOnTargetLine(this.car.front.position, ref this.carPosition);
			int nearestTargetLineIndex = this.carPosition.nearestTargetLineIndex;
			if (this.race.trackType == TrackType.CIRCUIT)
			{
				this.previousActiveWaypoint = ((nearestTargetLineIndex == 0) ? this.waypointList[this.waypointList.Count - 1] : this.waypointList[nearestTargetLineIndex - 1]);
				this.activeWaypoint = ((nearestTargetLineIndex == this.waypointList.Count - 1) ? this.waypointList[0] : this.waypointList[nearestTargetLineIndex + 1]);
			}
			else
			{
				this.previousActiveWaypoint = ((nearestTargetLineIndex == 0) ? this.waypointList[0] : this.waypointList[nearestTargetLineIndex - 1]);
				this.activeWaypoint = ((nearestTargetLineIndex == this.waypointList.Count - 1) ? this.waypointList[nearestTargetLineIndex + 1] : this.waypointList[nearestTargetLineIndex + 1]);
			}
			if (this.nextBrakepoint == null)
			{
				if (this.activeWaypoint != null)
				{
					// The first brakepoint is the active waypoint itself if it carries a brake
					// value, otherwise the brakepoint SetWaypoints linked to it; the method
					// returns right after choosing it.
					this.nextBrakepoint = ((this.activeWaypoint.brake > 0f) ? this.activeWaypoint : this.activeWaypoint.nextBrakepoint);
					return;
				}
			}
			else
			{
				// GetMidDistanceFrom is negative only within carLength past the brakepoint, so the
				// advance depends on this running on the ticks while the car crosses that stretch.
				float midDistanceFrom = this.GetMidDistanceFrom(this.nextBrakepoint.positionOnTrack);
				if (midDistanceFrom < 0f && this.nextBrakepoint.nextBrakepoint != null)
				{
					this.nextBrakepoint = this.nextBrakepoint.nextBrakepoint;
				}
			}
		}

		/// <summary>
		/// Places the steering target a look-ahead distance ahead of the car's projection on the
		/// target line and smooths it with SetTargetPos. The distance grows with speed, over 0–200:
		/// 10 to 25 in curves and 30 to 80 on straights, unless the waypoint sets lookAhead (at
		/// least 5). For example, speed 100 on a straight gives 55.
		/// </summary>
		private void SetMovingWaypoint()
		{
			if (this.carPosition == null || this.driver == null || this.activeWaypoint == null)
			{
				return;
			}
			int targetIndex = this.activeWaypoint.index;
			Vector3 pos = this.carPosition.pos;
			this.targetWPPos = this.targetPointPos;
			if (this.emergency)
			{
				this.targetWPPos = new Vector3(pos.x + 4f, pos.y, pos.z + 5f);
			}
			this.driver.leftCurve = this.activeWaypoint.leftCurve;
			this.driver.rightCurve = this.activeWaypoint.rightCurve;
			this.driver.noOvertake = this.activeWaypoint.noOvertake;
			if (this.lastTargetIndex < 0)
			{
				this.lastTargetIndex = targetIndex;
			}
			AIWaypoint lastTargetWaypoint = this.waypointList[this.lastTargetIndex];
			if (this.activeWaypoint.lookAhead != -1f)
			{
				this.distanceToMovingWP = Mathf.Max(this.activeWaypoint.lookAhead, 5f);
			}
			else if (this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || lastTargetWaypoint.leftCurve || lastTargetWaypoint.rightCurve)
			{
				this.distanceToMovingWP = Mathf.Lerp(10f, 25f, this.speed / 200f);
			}
			else
			{
				this.distanceToMovingWP = Mathf.Lerp(30f, 80f, this.speed / 200f);
			}
			// Opponent scan range: for example, a look-ahead of 13.75 gives 41.25, and anything
			// from about 16.7 upward is capped at 50.
			this.lookForwardDistance = Mathf.Min(this.distanceToMovingWP * 3f, 50f);
			// While overtaking in a curve off STAGE tracks, the usable lane shrinks to 55%, unless
			// the overtake side matches the curve direction, which keeps the full laneWidth.
			if (this.overtakeInProgress && this.race.trackType != TrackType.STAGE)
			{
				if (this.driver.leftCurve || this.driver.rightCurve)
				{
					this.freeLaneWidth = (((this.driver.rightCurve && this.driver.overtakeRight) || (this.driver.leftCurve && this.driver.overtakeLeft)) ? this.laneWidth : (this.laneWidth * 0.55f));
				}
			}
			float distanceFromPrevTarget = Vector2.Distance(new Vector2(this.prevTargetPoint.x, this.prevTargetPoint.z), new Vector2(pos.x, pos.z));
			// Recomputes only when forced, or once the car is nearer to the last target than the
			// look-ahead. It walks forward from the active index to the first target point at
			// least that far away, then places the target exactly that far along the direction to
			// it. On a STAGE track the walk stops at the end without setting a new target.
			if (this.forceCalcMovingWP || this.distanceToMovingWP > distanceFromPrevTarget)
			{
				while (true)
				{
					this.targetWPPos = this.targetPointList[targetIndex];
					if (Vector2.Distance(new Vector2(this.targetWPPos.x, this.targetWPPos.z), new Vector2(pos.x, pos.z)) >= this.distanceToMovingWP)
					{
						this.lastTargetIndex = targetIndex;
						this.forceCalcMovingWP = false;
						Vector3 toTarget = this.targetWPPos - pos;
						toTarget.y = 0f;
						this.targetWPPos = pos + toTarget.normalized * this.distanceToMovingWP;
						this.SetTargetPos(this.targetWPPos, 5f);
						return;
					}
					targetIndex++;
					if (targetIndex == this.targetPointList.Count)
					{
						if (this.race.trackType == TrackType.STAGE)
						{
							break;
						}
						targetIndex = 0;
					}
				}
			}
		}

		/// <summary>
		/// Scans every other driver and fills the per-tick opponent state: opponentFW (nearest car
		/// ahead in this lane), opponentOnSide (nearest car alongside), the too-close and emergency
		/// flags, and the driver's blockedLeft and blockedRight. These flags are set here on top of
		/// the false values Ai put there this tick.
		/// </summary>
		private void CheckOpponents()
		{
			if (this.driver == null)
			{
				return;
			}
			if (this.race == null)
			{
				this.race = RaceManager.Instance.Race;
			}
			if (this.race == null || this.race.drivers == null || this.race.drivers.Count < 2 || this.car == null)
			{
				return;
			}
			float nearestDistFW = 3.40282347E+38f;
			this.opponentToCloseFW = false;
			this.opponentToCloseSW = false;
			this.opponentOnSideDist = 3.40282347E+38f;
			this.opponentOnSideDistSign = 3.40282347E+38f;
			Driver previousOpponentFW = this.opponentFW;
			this.opponentFW = null;
			this.opponentOnSide = null;
			this.opponentDistFW = 0f;
			this.opponentDistSW = 0f;
			this.opponentDistSWSign = 0f;
			this.emergency = false;
			this.opponentToCloseFW = false;
			for (int i = 0; i < this.race.drivers.Count; i++)
			{
				if (this.race.drivers[i] != this.driver && this.race.drivers[i] != null)
				{
					Driver otherDriver = this.race.drivers[i];
					if (!(otherDriver.car == null) && otherDriver != this.driver)
					{
						CarLogic otherCar = otherDriver.car;
						float length = otherCar.length;
						float width = otherCar.width;
						float sideDistance = this.GetSideDistance(otherCar, this.driver.car, false);
						float distanceAhead = this.GetMidDistanceFrom(otherDriver.positionOnTrack);
						float absSideDistance = Mathf.Abs(sideDistance);
						// Example sizes: carWidth 2.3 and other width 1.8 give touching 2.05,
						// same-lane 2.55 and side range 3.45. A car counts as too close within its
						// own length along the track.
						float sideRange = this.carWidth * 1.5f;
						float tooCloseDistance = length;
						float touchingSideDistance = (this.carWidth + width) / 2f;
						float sameLaneSideDistance = touchingSideDistance + 0.5f;
						float otherSpeed = otherCar.speed;
						// A car behind is considered only if it is an AI not trying to overtake
						// this driver; cars behind that are passing, or the player, are left to
						// look after themselves.
						if ((otherDriver.opponentToOvertake != this.driver && !otherDriver.isPlayer) || !(distanceAhead < 0f))
						{
							// A very slow car just beyond the scan range, within 100, stretches
							// the range to its gap + 10. For example, own speed 90, the other car
							// at 30 and 70 ahead, and range 50 give 80.
							if (distanceAhead < 100f && this.lookForwardDistance < distanceAhead && otherSpeed < this.minRequiredSpeed && otherSpeed < this.speed - 25f)
							{
								this.lookForwardDistance = distanceAhead + 10f;
							}
							if (distanceAhead > -this.carLength && distanceAhead < this.lookForwardDistance)
							{
								if (absSideDistance < sideRange || otherDriver == this.opponentToOvertake)
								{
									if (absSideDistance < sameLaneSideDistance)
									{
										// The nearest car ahead whose side offset is within the
										// same-lane width becomes opponentFW, and its gaps are
										// stored for OvertakeDecision and Overtaking.
										if (distanceAhead > -this.carLength && distanceAhead < nearestDistFW)
										{
											this.opponentFW = otherDriver;
											nearestDistFW = distanceAhead;
											this.opponentDistFW = distanceAhead;
											this.opponentDistSW = absSideDistance;
											this.opponentDistSWSign = sideDistance;
											float requiredBrakingDistance = this.GetRequiredBrakingDistance(this.speed, otherSpeed);
											this.freeDistance = (otherDriver.car.transform.position - base.transform.position).magnitude;
											// Emergency: braking down to that car's speed needs at
											// least the straight-line distance to it, it is slower
											// than minRequiredSpeed, and the two overlap sideways.
											if (requiredBrakingDistance >= this.freeDistance && otherDriver.Speed < this.minRequiredSpeed && absSideDistance < touchingSideDistance)
											{
												this.emergency = true;
											}
											// Overlapping within the other car's length is handled
											// as too close instead of an emergency. The side the
											// other car sits on (beyond ±0.5) is blocked; when it
											// is centred, the side with less room beside it on the
											// track is blocked.
											if (distanceAhead < tooCloseDistance && absSideDistance < touchingSideDistance)
											{
												this.emergency = false;
												this.opponentToCloseFW = true;
												float centerTolerance = 0.5f;
												if (sideDistance < -centerTolerance)
												{
													this.driver.blockedLeft = true;
													this.driver.blockedRight = false;
												}
												else if (sideDistance > centerTolerance)
												{
													this.driver.blockedLeft = false;
													this.driver.blockedRight = true;
												}
												else
												{
													float roomLeft = this.laneWidth - otherDriver.distanceFromMidline;
													float roomRight = this.laneWidth + otherDriver.distanceFromMidline;
													if (roomLeft > roomRight)
													{
														this.driver.blockedLeft = false;
														this.driver.blockedRight = true;
													}
													else
													{
														this.driver.blockedLeft = true;
														this.driver.blockedRight = false;
													}
												}
											}
										}
									}
									else if (absSideDistance < this.opponentOnSideDist)
									{
										float centerTolerance = 0.5f;
										if (sideDistance < -centerTolerance)
										{
											this.driver.blockedLeft = true;
											this.driver.blockedRight = false;
										}
										else if (sideDistance > centerTolerance)
										{
											this.driver.blockedLeft = false;
											this.driver.blockedRight = true;
										}
										else
										{
											float roomLeft = this.laneWidth - this.opponentToOvertake.distanceFromMidline;
											float roomRight = this.laneWidth + this.opponentToOvertake.distanceFromMidline;
											if (roomLeft < width + this.carWidth)
											{
												this.driver.blockedLeft = true;
											}
											if (roomRight < width + this.carWidth)
											{
												this.driver.blockedRight = true;
											}
										}
										this.opponentOnSide = otherDriver;
										this.opponentOnSideDist = absSideDistance;
										this.opponentOnSideDistSign = sideDistance;
										this.opponentOnSideFWDist = distanceAhead;
										// A side car overlapping along the track sets
										// opponentToCloseSW, which makes SteerCar push away from
										// it.
										if (distanceAhead < tooCloseDistance && distanceAhead > -this.carLength)
										{
											this.opponentToCloseSW = true;
											if (this.opponentOnSideDistSign < 0f)
											{
												this.driver.blockedLeft = true;
											}
											else
											{
												this.driver.blockedRight = true;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// If the car ahead last tick has moved alongside, it stays as opponentFW so the
			// overtake keeps its target while passing.
			if (this.opponentOnSide != null && this.opponentOnSide == previousOpponentFW)
			{
				this.opponentFW = this.opponentOnSide;
			}
		}

		/// <summary>
		/// Returns front's sideways offset in rear's local frame: cos(atan2(z, x)) × |v| equals
		/// x·|v|/√(x²+z²), which is about local x when the height difference is small. Positive
		/// means to rear's right. For example, local (2, 0, 10) gives 2.
		/// </summary>
		private float GetSideDistance(CarLogic front, CarLogic rear, bool useAbs = true)
		{
			Transform frontTransform = front.transform;
			Vector3 frontLocal = rear.transform.InverseTransformPoint(frontTransform.position);
			float sideDistance = Mathf.Cos(Mathf.Atan2(frontLocal.z, frontLocal.x)) * frontLocal.magnitude;
			if (!useAbs)
			{
				return sideDistance;
			}
			return Mathf.Abs(sideDistance);
		}

		/// <summary>
		/// Treats v0→v1 and v2→v3 as rays and returns true when they meet at or beyond both starts,
		/// since the fractions have no upper bound of 1. It returns false for parallel lines or any
		/// shared endpoint.
		/// </summary>
		private bool VectorIntersection(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3)
		{
			if (v0 == v2 || v0 == v3 || v1 == v2 || v1 == v3)
			{
				return false;
			}
			float firstDx = v1.x - v0.x;
			float firstDy = v1.y - v0.y;
			float secondDx = v3.x - v2.x;
			float secondDy = v3.y - v2.y;
			float denominator = secondDy * firstDx - secondDx * firstDy;
			if (denominator == 0f)
			{
				return false;
			}
			float firstFraction = (secondDx * (v0.y - v2.y) - secondDy * (v0.x - v2.x)) / denominator;
			float secondFraction = (firstDx * (v0.y - v2.y) - firstDy * (v0.x - v2.x)) / denominator;
			return 0f <= firstFraction && 0f <= secondFraction;
		}

		/// <summary>
		/// Turns the car ahead into an overtake decision: it sets or clears overtakeInProgress,
		/// fills canOvertakeLeft/Right and overtakeLeft/Right, and updates lastForcedSide.
		/// Overtaking then acts on the chosen side.
		/// </summary>
		private void OvertakeDecision()
		{
			this.opponentToOvertake = null;
			if (this.opponentFW != null)
			{
				this.opponentToOvertake = this.opponentFW;
				this.opponentCar = this.opponentToOvertake.car;
				this.opponentAI = this.opponentCar.GetAI(false);
				this.minOvertakeDistance = this.opponentCar.length + 3f;
				// The decision window shrinks toward 2 × minOvertakeDistance as the opponent's
				// speed nears ours. For example, opponent length 4.5 gives a minimum of 7.5; with
				// range 50 and speed ratio 0.5, lerp(50, 15, 0.5) = 32.5. It doubles in an
				// emergency and is cut by 20% in curves.
				this.safeOvertakeDistance = Mathf.Lerp(this.lookForwardDistance, this.minOvertakeDistance * 2f, this.opponentCar.speed / this.speed);
				if (this.emergency)
				{
					this.safeOvertakeDistance *= 2f;
				}
				else if (this.driver.leftCurve || this.driver.rightCurve || this.opponentToOvertake.leftCurve || this.opponentToOvertake.rightCurve)
				{
					this.safeOvertakeDistance *= 0.8f;
				}
			}
			// Without a car ahead inside the window, all overtake state is dropped, including the
			// remembered side.
			if (this.driver == null || this.opponentToOvertake == null || this.opponentDistFW > this.safeOvertakeDistance || this.opponentDistFW < -this.carLength)
			{
				this.overtakeInProgress = false;
				this.overtakeWait = false;
				this.followMode = false;
				this.lastForcedSide = 0;
				return;
			}
			// These defaults from the last chosen side survive only when the block below is
			// skipped.
			bool canGoLeft = this.lastForcedSide < 0;
			bool canGoRight = this.lastForcedSide > 0;
			float speedMargin = 1f;
			this.overtakeInProgress = true;
			this.overtakeWait = false;
			// Room on each side of the opponent, with a 1 m margin; in a curve, the side named by
			// the condition below loses one car width.
			float roomLeft = this.laneWidth - this.opponentToOvertake.distanceFromMidline - 1f;
			float roomRight = this.laneWidth + this.opponentToOvertake.distanceFromMidline - 1f;
			if (this.driver.rightCurve || this.opponentToOvertake.rightCurve)
			{
				roomLeft -= this.carWidth;
			}
			else if (this.driver.leftCurve || this.opponentToOvertake.leftCurve)
			{
				roomRight -= this.carWidth;
			}
			// Sides are re-evaluated unless the opponent is at a no-overtake waypoint, is not much
			// slower, and its own AI is targeting this driver.
			if (!this.opponentToOvertake.noOvertake || this.opponentCar.speed < this.speed - this.minSpeedDifference || this.opponentAI.opponentToOvertake != this.driver)
			{
				// A side is open when its room exceeds the opponent's width and neither car is
				// blocked on it. In a curve toward the other side it also needs room for this car
				// and a speed advantage above 1. The opponent must be ahead, or on the opposite
				// side.
				canGoLeft = (roomLeft > this.opponentCar.width && ((!this.driver.rightCurve || (roomLeft > this.carWidth && this.opponentCar.speed < this.car.speed - speedMargin)) && !this.driver.blockedLeft && ((!this.opponentToOvertake.rightCurve || (roomLeft > this.opponentCar.width && this.opponentCar.speed < this.car.speed - speedMargin && this.driver.rightCurve)) && !this.opponentToOvertake.blockedLeft) && (this.opponentDistFW > 0f || this.opponentDistSWSign > 0f)));
				canGoRight = (roomRight > this.opponentCar.width && ((!this.driver.leftCurve || (this.driver.leftCurve && roomRight > this.carWidth && this.opponentCar.speed < this.car.speed - speedMargin)) && !this.driver.blockedRight && ((!this.opponentToOvertake.leftCurve || (roomRight > this.opponentCar.width && this.opponentCar.speed < this.car.speed - speedMargin && this.driver.leftCurve)) && !this.opponentToOvertake.blockedRight) && (this.opponentDistFW > 0f || this.opponentDistSWSign < 0f)));
				this.driver.canOvertakeLeft = canGoLeft;
				this.driver.canOvertakeRight = canGoRight;
			}
			// In an emergency with no open side, any unblocked side agreeing with the last forced
			// side is allowed.
			if (this.emergency && !canGoLeft && !canGoRight)
			{
				canGoLeft = (this.lastForcedSide <= 0 && !this.driver.blockedLeft);
				canGoRight = (this.lastForcedSide >= 0 && !this.driver.blockedRight);
			}
			// When too close with no open side, the car heads away from its blocked side, and it
			// sounds the horn only when that opponent is the player.
			if (this.opponentToCloseFW && !canGoLeft && !canGoRight)
			{
				canGoLeft = this.driver.blockedRight;
				canGoRight = this.driver.blockedLeft;
				if (this.opponentToOvertake.AI == AIMode.Player)
				{
					this.car.hornSwitch = true;
				}
			}
			else if (this.opponentToOvertake.AI == AIMode.Player)
			{
				this.car.hornSwitch = false;
			}
			// With both sides open, lastForcedSide adds a 0.5 hysteresis. For example, after going
			// right and with the opponent 0.3 to the right, it keeps going right. Switching needs
			// the opponent more than 0.5 onto the other side.
			if (canGoLeft && canGoRight)
			{
				float centerTolerance = 0.5f;
				if ((this.lastForcedSide == 1 && this.opponentDistSWSign > centerTolerance) || (this.opponentDistSWSign > 0f && this.lastForcedSide == 0) || (this.opponentDistSWSign > -centerTolerance && this.lastForcedSide == -1))
				{
					this.driver.overtakeLeft = true;
					this.driver.overtakeRight = false;
					this.lastForcedSide = -1;
					return;
				}
				this.driver.overtakeLeft = false;
				this.driver.overtakeRight = true;
				this.lastForcedSide = 1;
				return;
			}
			else
			{
				this.driver.overtakeLeft = canGoLeft;
				this.driver.overtakeRight = canGoRight;
				this.lastForcedSide = 0;
				if (canGoLeft)
				{
					this.lastForcedSide = -1;
					return;
				}
				if (canGoRight)
				{
					this.lastForcedSide = 1;
					return;
				}
			}
		}

		/// <summary>
		/// Either drives the overtake, by putting the steering target beside and ahead of the
		/// opponent, or waits behind it and matches its speed. Runs only when OvertakeDecision left
		/// overtakeInProgress set.
		/// </summary>
		private void Overtaking()
		{
			float opponentSpeed = this.opponentCar.speed;
			float opponentWidth = this.opponentCar.width;
			float opponentLength = this.opponentCar.length;
			bool inCurve = this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || this.opponentToOvertake.leftCurve || this.opponentToOvertake.rightCurve;
			float touchingSideDistance = (opponentWidth + this.carWidth) / 2f;
			float roomLeft = this.laneWidth - this.opponentToOvertake.distanceFromMidline;
			float roomRight = this.laneWidth + this.opponentToOvertake.distanceFromMidline;
			bool flag2 = (this.activeWaypoint.leftCurve && this.driver.distanceFromMidline < 0f) || (this.activeWaypoint.rightCurve && this.driver.distanceFromMidline < 0f);
			bool onOvertakeSide = (this.opponentDistSWSign > 0f && this.driver.overtakeLeft) || (this.opponentDistSWSign < 0f && this.driver.overtakeRight);
			// requiredRoom starts at this car's width + 1. If the car is not yet on the overtake
			// side, the opponent's side offset + 1 is added, to cover crossing behind it.
			float requiredRoom = this.carWidth + 1f;
			int overtakeSide = (!this.driver.overtakeLeft && !this.driver.overtakeRight) ? 0 : (this.driver.overtakeLeft ? -1 : 1);
			// For side −1 this is laneWidth − offset, the room left of the opponent; for +1,
			// laneWidth + offset, the room on its right.
			float roomOnOvertakeSide = this.laneWidth - this.opponentToOvertake.distanceFromMidline * (float)(-overtakeSide);
			if (!onOvertakeSide)
			{
				requiredRoom += this.opponentDistSW + 1f;
			}
			// A slow opponent or a tight situation triples the safe distance and asks for 2 more
			// of room. The multiplier applies to the value OvertakeDecision recomputes each tick,
			// so it does not build up.
			if (this.emergency || this.opponentToCloseFW || opponentSpeed < this.minRequiredSpeed || opponentSpeed < this.speed - this.minSpeedDifference)
			{
				this.safeOvertakeDistance *= 3f;
				requiredRoom += 2f;
			}
			if (this.emergency || this.opponentToCloseFW)
			{
				bool goLeft = this.driver.canOvertakeLeft ? this.driver.canOvertakeLeft : (!this.driver.blockedLeft);
				bool goRight = this.driver.canOvertakeRight ? this.driver.canOvertakeRight : (!this.driver.blockedRight);
				// When in danger, the car commits only if much faster, overlapping by more than
				// half the opponent's length, or nose to tail with a very slow car. If no single
				// side is open, it goes away from the opponent: an opponent on the left (negative
				// sign) sends it right.
				if (opponentSpeed < this.speed - 25f || this.opponentDistFW < opponentLength / 2f || (this.opponentDistFW - opponentLength < 1f && opponentSpeed < this.minRequiredSpeed))
				{
					this.overtakeWait = false;
					if (!(goLeft || goRight) || (goLeft && goRight))
					{
						goRight = this.opponentDistSWSign < 0f;
						goLeft = !goRight;
					}
					this.driver.overtakeLeft = goLeft;
					this.driver.overtakeRight = goRight;
				}
				else
				{
					this.overtakeWait = true;
				}
			}
			else if (this.mode == AIMode.Finish && this.race.trackType == TrackType.CIRCUIT && opponentSpeed > this.minRequiredSpeed)
			{
				this.overtakeWait = true;
			}
			else if (overtakeSide == 0)
			{
				this.overtakeWait = true;
			}
			else if (this.opponentDistSW < touchingSideDistance && ((this.driver.overtakeRight && this.driver.distanceFromMidline < -this.laneWidth) || (this.driver.overtakeLeft && this.driver.distanceFromMidline > this.laneWidth)))
			{
				this.overtakeWait = true;
			}
			else if (this.opponentDistFW > this.safeOvertakeDistance || roomOnOvertakeSide < requiredRoom)
			{
				this.overtakeWait = true;
			}
			else if (this.opponentToOvertake.noOvertake && ((opponentSpeed > this.targetSpeed - this.minSpeedDifference && this.speed > opponentSpeed + 15f) || inCurve))
			{
				this.overtakeWait = true;
			}
			else if (this.opponentDistFW < this.safeOvertakeDistance && this.opponentCar.speed > this.targetSpeed - 10f && ((this.activeWaypoint.leftCurve && this.driver.overtakeRight && (this.driver.blockedRight || this.opponentToOvertake.blockedRight || this.driver.distanceFromMidline > this.opponentToOvertake.distanceFromMidline || roomRight < 6f)) || (this.activeWaypoint.rightCurve && this.driver.overtakeLeft && (this.driver.blockedLeft || this.opponentToOvertake.blockedLeft || this.driver.distanceFromMidline < this.opponentToOvertake.distanceFromMidline || roomLeft < 6f))))
			{
				this.overtakeWait = true;
			}
			else if (inCurve && this.opponentToOvertake.IsOvertaking)
			{
				this.overtakeWait = true;
			}
			else if (flag2 && this.opponentDistFW > this.minOvertakeDistance && this.opponentDistSW < touchingSideDistance && this.speed - opponentSpeed < this.minSpeedDifference)
			{
				this.overtakeWait = true;
			}
			if (!this.overtakeWait)
			{
				this.followMode = false;
				Vector3 overtakeTarget = Vector3.zero;
				// For example, carWidth 2.3 already on the overtake side gives requiredRoom 3.3,
				// so the target sits 4.3 to the side; it is negative for left.
				float sideOffset = (requiredRoom + 1f) * (float)overtakeSide;
				// Forward offset: carLength while overlapping, the full gap once on the overtake
				// side, otherwise the gap minus half the opponent's length.
				float forwardOffset = (this.opponentDistFW < opponentLength) ? this.carLength : (onOvertakeSide ? this.opponentDistFW : (this.opponentDistFW - opponentLength / 2f));
				float targetLerpSpeed = 5f;
				// Too close lowers the forward offset when the gap exceeds the opponent's length
				// and speeds up the target smoothing. Curves stretch the forward offset (×1.5 on
				// the outside, ×1.4 otherwise) and slow the smoothing to 1; an emergency widens
				// the side offset by 80%.
				if (this.opponentToCloseFW)
				{
					if (this.opponentDistFW > opponentLength)
					{
						forwardOffset = this.opponentDistFW - opponentLength + this.car.length / 2f;
					}
					targetLerpSpeed = 6f;
				}
				else if ((this.activeWaypoint.leftCurve && this.driver.overtakeRight) || (this.activeWaypoint.rightCurve && this.driver.overtakeLeft))
				{
					forwardOffset *= 1.5f;
					targetLerpSpeed = 1f;
				}
				else if (this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve)
				{
					forwardOffset *= 1.4f;
					targetLerpSpeed = 1f;
				}
				if (this.emergency)
				{
					sideOffset *= 1.8f;
					targetLerpSpeed = 6f;
				}
				Vector3 position = base.transform.position;
				position.y = 0f;
				overtakeTarget = position + base.transform.forward * forwardOffset + base.transform.right * sideOffset;
				this.SetTargetPos(overtakeTarget, targetLerpSpeed);
				return;
			}
			// While waiting, the side choice is cleared. Speed is matched when the gap behind the
			// opponent's tail is within half the range between safe and minimum distance, for
			// example (32.5 − 7.5) / 2 = 12.5, or when much faster, too close or already
			// following.
			this.lastForcedSide = 0;
			float matchSpeedDistance = (this.safeOvertakeDistance - this.minOvertakeDistance) / 2f;
			if (this.opponentDistFW - opponentLength < matchSpeedDistance || this.speed > opponentSpeed * 1.5f || this.opponentToCloseFW || this.followMode)
			{
				this.MatchingSpeed(this.opponentToOvertake, this.opponentDistFW - opponentLength, -5f);
			}
		}

		/// <summary>
		/// Moves the target a fraction fixedDeltaTime × speed of the way from the previous target.
		/// For example, 0.02 × 5 covers 10% per tick. A zero previous target counts as none, so the
		/// first target is taken as is. The unsnapped value is kept so that ground snapping does
		/// not feed back into the smoothing.
		/// </summary>
		private void SetTargetPos(Vector3 pos, float speed)
		{
			if (this.prevTargetPoint != Vector3.zero)
			{
				this.targetPointPos = Vector3.Lerp(this.prevTargetPoint, pos, Time.fixedDeltaTime * speed);
			}
			else
			{
				this.targetPointPos = pos;
			}
			this.prevTargetPoint = this.targetPointPos;
			this.targetPointPos = TerrainTools.GetGroundPosition(this.targetPointPos);
		}

		/// <summary>
		/// Acts only when the opponent plus speedDiff is slower, or when already following. A
		/// margin of lerp(20, 1, speed ratio) is taken off the gap. For example, 100 vs 60 gives
		/// 8.6; if braking would need more than what is left, it follows at the opponent's speed +
		/// speedDiff.
		/// </summary>
		private void MatchingSpeed(Driver op, float freeDistance, float speedDiff = 0f)
		{
			if (op.car.speed + speedDiff < this.speed || this.followMode)
			{
				float requiredBrakingDistance = this.GetRequiredBrakingDistance(this.speed, op.car.speed);
				freeDistance -= Mathf.Lerp(20f, 1f, op.car.speed / this.speed);
				if (requiredBrakingDistance > freeDistance)
				{
					this.followMode = true;
					this.desiredSpeed = op.car.speed + speedDiff;
				}
			}
		}

		/// <summary>
		/// Steers toward targetPointPos: the angle asin(x/|v|) in degrees is normalised by the
		/// wheel's maxAngle. For example, a target 10 ahead and 2 right gives 11.3°, or 0.377 of a
		/// 30° maximum. Small corrections are then added.
		/// </summary>
		private void SteerCar()
		{
			Vector3 localTarget = base.transform.InverseTransformPoint(this.targetPointPos);
			float targetSteer = Mathf.Asin(localTarget.x / localTarget.magnitude) * 57.29578f;
			targetSteer /= this.steering.maxAngle;
			float steerCorrection = 0f;
			// A car alongside adds 0.06 away from the blocked side, cut to 30% when the push would
			// be against the curve direction as tested below.
			if (this.opponentToCloseSW)
			{
				if (this.driver.blockedLeft)
				{
					steerCorrection += 0.06f;
				}
				else if (this.driver.blockedRight)
				{
					steerCorrection -= 0.06f;
				}
				if ((this.driver.rightCurve && steerCorrection < 0f) || (this.driver.leftCurve && steerCorrection > 0f))
				{
					steerCorrection *= 0.3f;
				}
			}
			// Without a side push: below 1.2 of free lane (2.5 in curves) a correction of up to
			// 0.1 is added, signed by the car's midline offset. The waypoint line then pulls back
			// 0.02 per unit of offset beyond a 0.2 dead zone, clamped to ±0.1. For example, an
			// offset of 3 gives −0.06.
			if (steerCorrection == 0f)
			{
				float minFreeLane = (this.driver.rightCurve || this.driver.leftCurve) ? 2.5f : 1.2f;
				if (this.freeLaneWidth < minFreeLane)
				{
					float sideSign = Mathf.Sign(this.driver.distanceFromMidline);
					steerCorrection += Mathf.Lerp(0.1f, 0f, this.freeLaneWidth / minFreeLane) * sideSign;
				}
				this.sideDistFromWP = 0f;
				if (this.enableWPCorrection && !this.overtakeInProgress && this.race.trackType != TrackType.STAGE && this.getTargetLinePosition(this.prevWPPos, this.activeWPPos, base.transform.position, ref this.wpLinePos))
				{
					// The cross product uses the segment reversed (active toward previous), so its
					// sign is opposite to the convention in GetPositionOnTrack.
					this.sideDistFromWP = Vector3.Distance(base.transform.position, this.wpLinePos) * Mathf.Sign((this.prevWPPos.x - this.activeWPPos.x) * (base.transform.position.z - this.activeWPPos.z) - (this.prevWPPos.z - this.activeWPPos.z) * (base.transform.position.x - this.activeWPPos.x));
					if (Mathf.Abs(this.sideDistFromWP) > 0.2f)
					{
						steerCorrection += Mathf.Clamp(this.sideDistFromWP * -0.02f, -0.1f, 0.1f);
					}
				}
			}
			this.steering.SteerAngle = targetSteer + steerCorrection;
		}

		/// <summary>
		/// Turns the active waypoint and upcoming brakepoint into desiredSpeed, and leaves
		/// brakingDistance and freeDistance for SetSpeed. A speed cap applies in an emergency
		/// (opponent − 10, at least half of minRequiredSpeed) and in Finish (half of wpSpeed, at
		/// most 80); a STAGE finish wants 0.
		/// </summary>
		private void CalculateDesiredSpeed()
		{
			this.freeDistance = 0f;
			if (this.activeWaypoint == null)
			{
				return;
			}
			float speedCap = 0f;
			if (this.emergency && this.opponentToOvertake != null)
			{
				speedCap = Mathf.Max((float)this.opponentToOvertake.car.speed - 10f, this.minRequiredSpeed / 2f);
			}
			else if (this.mode == AIMode.Finish)
			{
				if (this.race.trackType == TrackType.STAGE)
				{
					this.desiredSpeed = 0f;
					return;
				}
				// This wpSpeed is the one left from the previous tick, since the new value is
				// computed below.
				speedCap = Mathf.Clamp(this.wpSpeed * 0.5f, 0f, 80f);
			}
			AIWaypoint waypoint = this.activeWaypoint;
			this.brakingDistance = 0f;
			this.freeDistance = 0f;
			if (waypoint != null)
			{
				// On a STAGE track, a waypoint or brakepoint with brake 1 lifts the limit to 600.
				if (this.race.trackType == TrackType.STAGE && (waypoint.brake == 1f || (this.nextBrakepoint != null && this.nextBrakepoint.brake == 1f)) && this.mode != AIMode.Finish)
				{
					this.wpSpeed = 600f;
				}
				else
				{
					this.wpSpeed = ((waypoint.speed < 0f) ? 600f : waypoint.speed);
					AIWaypoint lastTargetWaypoint = this.waypointList[this.lastTargetIndex];
					// In Taxi mode, and near any curve flag on the active, previous or last target
					// waypoint, the recorded speed replaces the set speed.
					if (this.mode == AIMode.Taxi || waypoint.leftCurve || waypoint.rightCurve || this.previousActiveWaypoint.leftCurve || this.previousActiveWaypoint.rightCurve || lastTargetWaypoint.leftCurve || lastTargetWaypoint.rightCurve)
					{
						this.wpSpeed = waypoint.recordedSpeed;
					}
					if (this.nextBrakepoint != null)
					{
						// Brakes for the brakepoint once the track distance to it is within the
						// braking distance. For example, from 120 down to 60 needs 36–72; with 30
						// left, wpSpeed becomes min(recorded, set) = 60. The distance is computed
						// to the set speed.
						float brakepointSpeed = Mathf.Min(this.nextBrakepoint.recordedSpeed, this.nextBrakepoint.speed);
						if (brakepointSpeed <= this.speed)
						{
							this.brakingDistance = this.GetRequiredBrakingDistance(this.speed, this.nextBrakepoint.speed);
							this.freeDistance = this.GetMidDistanceFrom(this.nextBrakepoint.positionOnTrack);
							if (this.freeDistance <= this.brakingDistance)
							{
								this.wpSpeed = brakepointSpeed;
							}
						}
					}
				}
			}
			// Race driving never asks for less than minRequiredSpeed; Taxi allows down to 5.
			if (this.mode == AIMode.Taxi)
			{
				this.desiredSpeed = Mathf.Clamp(this.wpSpeed, 5f, 600f);
			}
			else
			{
				this.desiredSpeed = Mathf.Clamp(this.wpSpeed, this.minRequiredSpeed, 600f);
			}
			if (speedCap > 0f && this.desiredSpeed > speedCap)
			{
				this.desiredSpeed = speedCap;
			}
		}

		/// <summary>
		/// Kinetic energy ½mv² divided by the maximum brake power, clamped to 0..1.
		/// </summary>
		private float GetBrakeStop()
		{
			return Mathf.Clamp01(0.5f * this.car.Mass * this.car.speed * this.car.speed / this.car.MaxBrakePower);
		}

		/// <summary>
		/// Returns 0 when not slowing down and 100 when the car has no brake power. Otherwise, with
		/// d = 0.1 × the speed drop, it blends from 2d² at grip 0 to d² at grip 1 or more. Grip is
		/// surface friction × npcSkill × 1200/mass × front grip, raised 20% during an active
		/// overtake. For example, 120→60 gives 36 to 72.
		/// </summary>
		private float GetRequiredBrakingDistance(float currentSpeed, float newSpeed)
		{
			if (currentSpeed <= 0f || currentSpeed < newSpeed || newSpeed < 0f)
			{
				return 0f;
			}
			if (this.car.MaxBrakePower <= 0f)
			{
				return 100f;
			}
			float grip = this.car.SurfaceFriction;
			grip *= this.npcSkill;
			grip *= 1200f / this.car.Mass;
			grip *= this.car.frontGrip;
			if (this.overtakeInProgress && !this.overtakeWait)
			{
				grip *= 1.2f;
			}
			float speedDrop = (currentSpeed - newSpeed) * 0.1f;
			float speedDropSquared = speedDrop * speedDrop;
			return Mathf.Lerp(speedDropSquared * 2f, speedDropSquared, grip);
		}

		/// <summary>
		/// Turns targetSpeed into pedal values, with limits from the surface, drive layout,
		/// steering and slide. The results are copied back to acceleration and brake for the next
		/// tick.
		/// </summary>
		private void SetSpeed()
		{
			float fixedDeltaTime = Time.fixedDeltaTime;
			// On a circuit finish, throttle rises by 0.02 × |speed gap| × dt per tick up to 0.8
			// and falls by |gap| × dt down to 0.1, and the brake follows the waypoint. A STAGE
			// finish brakes fully, or at 0.3 while the rear slides.
			if (this.race != null && this.mode == AIMode.Finish)
			{
				if (this.race.trackType == TrackType.STAGE)
				{
					this.car.brake = ((this.car.rearSideSlide > 0.1f) ? 0.3f : 1f);
					this.car.acceleration = 0f;
				}
				else
				{
					float minAcceleration = 0.1f;
					float maxAcceleration = 0.8f;
					float accelerationStep = Mathf.Abs(this.desiredSpeed - this.speed) * Time.fixedDeltaTime;
					if (this.desiredSpeed > this.speed)
					{
						this.car.acceleration += accelerationStep * 0.02f;
						if (this.car.acceleration > maxAcceleration)
						{
							this.car.acceleration = maxAcceleration;
						}
					}
					else if (this.desiredSpeed < this.speed)
					{
						this.car.acceleration -= accelerationStep;
						if (this.car.acceleration < minAcceleration)
						{
							this.car.acceleration = minAcceleration;
						}
					}
					this.car.brake = this.activeWaypoint.brake;
				}
				this.acceleration = this.car.acceleration;
				this.brake = this.car.brake;
				return;
			}
			if (this.race == null || (this.race.trackType == TrackType.STAGE && this.mode == AIMode.Finish && this.driver.result.position > 1))
			{
				// Without a race, the car brakes between 0.5 and 1 as speed goes from 0 to 100.
				this.acceleration = 0f;
				this.brake = Mathf.Lerp(0.5f, 1f, this.speed / 100f);
				this.car.acceleration = this.acceleration;
				this.car.brake = this.brake;
				return;
			}
			float surfaceFriction = this.car.SurfaceFriction;
			// Slide limits depend on the drive layout and surface and are then scaled by axle grip
			// × friction. A STAGE run on drag tires or salt lake sets them to 1, so they barely
			// restrain it.
			float frontSlideLimit = this.isFrontWheelDrive ? 0.1f : 0.05f;
			float rearSlideLimit = this.isFrontWheelDrive ? 0.2f : 0.13f;
			float drivenGrip = this.isFrontWheelDrive ? (this.car.frontGrip * surfaceFriction) : (this.car.rearGrip * surfaceFriction);
			bool onTarmac = this.car.Surface == SurfaceType.ROAD || this.car.Surface == SurfaceType.RACETARMAC;
			float nonZeroSpeed = (this.speed > 1f) ? this.speed : 1f;
			// Steering beyond this cuts throttle: 0.3 × 120/speed on tarmac, 200/speed off it. For
			// example, 0.3 at 120 and 0.6 at 60 on tarmac; speeds below 1 count as 1.
			float steerLimit = onTarmac ? (0.3f * (120f / nonZeroSpeed)) : (0.3f * (200f / nonZeroSpeed));
			if (this.race.trackType != TrackType.STAGE || (this.car.TireType != Tire.TireType.drag && this.car.Surface != SurfaceType.SALTLAKE))
			{
				if (this.isFrontWheelDrive)
				{
					if (!onTarmac)
					{
						frontSlideLimit = 0.65f;
						rearSlideLimit = 0.55f;
					}
					else if (this.car.Surface == SurfaceType.RACETARMAC)
					{
						frontSlideLimit = 0.1f;
						rearSlideLimit = 0.18f;
					}
				}
				else if (this.car.Surface == SurfaceType.RACETARMAC)
				{
					frontSlideLimit = 0.1f;
					rearSlideLimit = 0.11f;
				}
				else if (this.car.Surface != SurfaceType.ROAD)
				{
					frontSlideLimit = 0.28f;
					rearSlideLimit = 0.2f;
				}
			}
			else
			{
				frontSlideLimit = 1f;
				rearSlideLimit = 1f;
				this.targetSpeed = Mathf.Max(this.minRequiredSpeed, this.desiredSpeed);
			}
			frontSlideLimit *= this.car.frontGrip * surfaceFriction;
			rearSlideLimit *= this.car.rearGrip * surfaceFriction;
			float absSteer = Mathf.Abs(this.car.SteerAngle);
			this.slide = 0f;
			// For example, a rear slide of 0.2 against a limit of 0.1 gives 0.5; a front slide
			// beyond its limit averages its ratio in.
			if (this.car.rearSideSlide > rearSlideLimit)
			{
				this.slide = Mathf.Clamp01(rearSlideLimit / this.car.rearSideSlide);
			}
			if (this.car.frontSideSlide > frontSlideLimit)
			{
				this.slide = Mathf.Clamp01((this.slide + frontSlideLimit / this.car.frontSideSlide) / 2f);
			}
			this.targetSpeed = ((this.mode != AIMode.Taxi) ? Mathf.Max(this.minRequiredSpeed, this.desiredSpeed) : this.desiredSpeed);
			// Waiting behind a car that is too close brakes fully, whatever the speeds.
			if (this.opponentToCloseFW && this.overtakeInProgress && this.overtakeWait)
			{
				this.car.brake = 1f;
				this.car.acceleration = 0f;
			}
			else if (this.speed < this.targetSpeed && this.gBox != null && !this.gBox.Shifting)
			{
				this.car.brake = 0f;
				// Careful throttle: above minRequiredSpeed with heavy steering, or sliding in a
				// narrow lane or far from the line. The last throttle is scaled by driven grip,
				// skill, steering (rear drive), slide on the inside of a curve and line offset, so
				// the cut builds up over consecutive ticks.
				if (this.car.speed > this.minRequiredSpeed && (absSteer > steerLimit || (this.slide > 0f && (this.freeLaneWidth < 0.5f || (this.freeLaneWidth < 2.5f && (this.driver.leftCurve || this.driver.rightCurve)) || this.sideDistFromWP > 4f))))
				{
					float throttleFactor = 1f;
					if (!this.isFrontWheelDrive)
					{
						throttleFactor = Mathf.Lerp(1f, 0.8f, absSteer);
					}
					throttleFactor *= drivenGrip;
					throttleFactor *= this.npcSkill;
					if ((this.activeWaypoint.rightCurve && this.driver.distanceFromMidline > 0f) || (this.activeWaypoint.leftCurve && this.driver.distanceFromMidline < 0f))
					{
						if (this.isFrontWheelDrive)
						{
							throttleFactor *= Mathf.Lerp(1f, 0.85f, this.slide);
						}
						else
						{
							throttleFactor *= Mathf.Lerp(1f, 0.45f, this.slide);
						}
					}
					if (this.enableWPCorrection && !this.overtakeInProgress && this.race.trackType != TrackType.STAGE)
					{
						throttleFactor *= Mathf.Lerp(1f, 0.5f, this.sideDistFromWP / 3f);
					}
					if (this.mode == AIMode.Taxi)
					{
						// Taxi eases toward full throttle by the fraction still missing from the
						// recorded speed; for example, recorded 50 at speed 40 gives 0.2 × dt.
						float recordedSpeedRatio = (this.activeWaypoint.recordedSpeed - this.car.speed) / this.activeWaypoint.recordedSpeed;
						this.car.acceleration = Mathf.Lerp(this.car.acceleration, 1f, recordedSpeedRatio * fixedDeltaTime);
					}
					else
					{
						this.car.acceleration = this.acceleration * throttleFactor;
					}
					if (this.car.acceleration < 0.1f)
					{
						this.car.clutch = 1f;
					}
				}
				else
				{
					float throttleCutRate = 1f;
					// With nearly straight wheels, or on a drag or salt-lake STAGE run, the car
					// takes full throttle on straights. In curves or slides it blends toward the
					// waypoint's recorded accelerator when over target, otherwise toward 1.
					if (absSteer < 0.2f || (this.race.trackType == TrackType.STAGE && (this.car.TireType == Tire.TireType.drag || this.car.Surface == SurfaceType.SALTLAKE)))
					{
						if (this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || this.slide > 0.15f)
						{
							if (this.speed > this.targetSpeed)
							{
								this.car.acceleration = Mathf.Lerp(this.acceleration, this.activeWaypoint.recordedAccelerator, fixedDeltaTime * 2f);
							}
							else
							{
								this.car.acceleration = Mathf.Lerp(this.car.acceleration, 1f, fixedDeltaTime * 2f);
							}
						}
						else if (this.mode == AIMode.Taxi && this.activeWaypoint.recordedSpeed != 0f)
						{
							float recordedSpeedRatio = (this.activeWaypoint.recordedSpeed - this.car.speed) / this.activeWaypoint.recordedSpeed;
							this.car.acceleration = Mathf.Lerp(this.car.acceleration, 1f, recordedSpeedRatio * fixedDeltaTime);
						}
						else
						{
							this.car.acceleration = 1f;
						}
					}
					else
					{
						// Otherwise throttle is cut harder with slide (a rate of 1 to 50). For
						// example, speed 100 with target 120, slide 0.5 and dt 0.02 gives t =
						// 0.85, so throttle 0.235.
						throttleCutRate = Mathf.Lerp(1f, 50f, this.slide);
						if (this.overtakeInProgress && this.overtakeWait)
						{
							throttleCutRate *= 1.2f;
						}
						if (!onTarmac)
						{
							throttleCutRate *= ((this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve) ? 1.45f : 1.15f);
						}
						if (this.slide > 0.1f || this.driver.leftCurve || this.driver.rightCurve)
						{
							this.car.acceleration = Mathf.Lerp(1f, 0.1f, this.speed / this.targetSpeed * throttleCutRate * fixedDeltaTime * 2f);
						}
						else
						{
							this.car.acceleration = Mathf.Lerp(this.car.acceleration, 1f, fixedDeltaTime);
						}
						if (this.speed > this.targetSpeed * 0.8f && this.car.acceleration > this.activeWaypoint.recordedAccelerator)
						{
							this.car.acceleration = this.activeWaypoint.recordedAccelerator;
						}
					}
				}
			}
			else if (this.speed > this.targetSpeed && this.speed > 0f)
			{
				// Above target: within 5 of it, with the brakepoint at least 90% of the braking
				// distance away, the car coasts. Otherwise it brakes toward 0.8 in curves, slides
				// or heavy steering, else toward 1 scaled by how short of room it is. The brake
				// never exceeds the waypoint's recorded brake when that is set.
				float freeDistanceRatio = Mathf.Min(this.freeDistance / ((this.brakingDistance == 0f) ? 1f : this.brakingDistance), 1f);
				float safeTargetSpeed = (this.targetSpeed < 1f) ? 1f : this.targetSpeed;
				float overspeedRatio = this.speed / safeTargetSpeed;
				if (safeTargetSpeed + 5f > this.speed && freeDistanceRatio > 0.9f)
				{
					this.car.acceleration = Mathf.Lerp(this.car.acceleration, 0f, overspeedRatio * fixedDeltaTime);
					this.car.brake = 0f;
				}
				else
				{
					this.car.acceleration = 0f;
					this.car.brake = this.brake;
					if (absSteer > 0.15f || this.driver.leftCurve || this.driver.rightCurve || this.slide > 0.2f)
					{
						if (this.speed > safeTargetSpeed)
						{
							this.car.brake = Mathf.Lerp(this.brake, 0.8f, surfaceFriction * (1f - this.slide) * overspeedRatio);
						}
					}
					else
					{
						this.car.brake = Mathf.Lerp(this.brake, 1f, surfaceFriction * (1f - this.slide) * overspeedRatio * (1f - freeDistanceRatio));
					}
				}
				if (this.car.brake > this.activeWaypoint.recordedBrake && this.targetSpeed < this.speed && this.activeWaypoint.recordedBrake > 0f)
				{
					this.car.brake = this.activeWaypoint.recordedBrake;
				}
			}
			this.car.handbrake = 0f;
			// Brake values below 0.12 are dropped; above that, strong steering eases the brake
			// slightly each tick.
			if (this.car.brake < 0.12f)
			{
				this.car.brake = 0f;
			}
			else if (absSteer > 0.1f)
			{
				this.car.brake *= Mathf.Lerp(1f, 1f - absSteer, fixedDeltaTime);
			}
			this.acceleration = this.car.acceleration;
			this.brake = this.car.brake + this.car.handbrake;
			this.prevSpeed = this.speed;
		}

		/// <summary>
		/// Same nearest-segment search as GetPositionOnTrack, for the active waypoint; it returns
		/// only the signed midline offset.
		/// </summary>
		private float ActiveWaypointMidlineDistance()
		{
			float nearestSqrDistance = 3.40282347E+38f;
			int nearestIndex = -1;
			Vector3 position = this.activeWaypoint.transform.position;
			for (int i = 0; i < this.driver.Midline.Length - 1; i++)
			{
				Vector3 segmentStart = this.driver.Midline[i].position;
				Vector3 segmentEnd = this.driver.Midline[i + 1].position;
				float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, position.x, position.z);
				if (sqrDistance < nearestSqrDistance)
				{
					nearestSqrDistance = sqrDistance;
					nearestIndex = i;
				}
			}
			if (this.driver.trackType == TrackType.CIRCUIT)
			{
				Vector3 closingStart = this.driver.Midline[this.driver.Midline.Length - 1].position;
				Vector3 closingEnd = this.driver.Midline[0].position;
				float closingSqrDistance = this.dist3(closingStart.x, closingStart.z, closingEnd.x, closingEnd.z, position.x, position.z);
				if (closingSqrDistance < nearestSqrDistance)
				{
					nearestSqrDistance = closingSqrDistance;
					nearestIndex = this.driver.Midline.Length - 1;
				}
			}
			Vector3 midlinePoint = Vector3.zero;
			Vector3 nearestStart = this.driver.Midline[nearestIndex].position;
			int nextIndex = (nearestIndex == this.driver.Midline.Length - 1) ? 0 : (nearestIndex + 1);
			Vector3 nearestEnd = this.driver.Midline[nextIndex].position;
			nearestStart.y = 0f;
			nearestEnd.y = 0f;
			position.y = 0f;
			CarLogic.getMidlinePosition(nearestStart, nearestEnd, position, ref midlinePoint);
			return Vector2.Distance(new Vector2(midlinePoint.x, midlinePoint.z), new Vector2(position.x, position.z)) * Mathf.Sign((nearestEnd.x - nearestStart.x) * (position.z - nearestStart.z) - (nearestEnd.z - nearestStart.z) * (position.x - nearestStart.x));
		}

		/// <summary>
		/// Compares yaw only: headings atan2(x, z) in degrees, then the shortest signed difference.
		/// For example, 170° and −170° give 20.
		/// </summary>
		private float GetSignedAngle(Quaternion q1, Quaternion q2)
		{
			Vector3 forward1 = q1 * Vector3.forward;
			Vector3 forward2 = q2 * Vector3.forward;
			float heading1 = Mathf.Atan2(forward1.x, forward1.z) * 57.29578f;
			float heading2 = Mathf.Atan2(forward2.x, forward2.z) * 57.29578f;
			return Mathf.DeltaAngle(heading1, heading2);
		}

		/// <summary>
		/// Finds the nearest target-line segment to pos and stores its start index and the
		/// projected point. The closing segment counts on a circuit or with no race. At least one
		/// target point must exist, which SetActiveWaypoint checks.
		/// </summary>
		private void FindCarPositionOnTargetLine(Vector3 pos, ref CarAI.CarPosition carPosition)
		{
			int lastIndex = this.targetPointList.Count - 1;
			float nearestSqrDistance = 3.40282347E+38f;
			int nearestIndex = -1;
			Vector3 segmentStart = this.targetPointList[0];
			for (int i = 0; i < lastIndex; i++)
			{
				Vector3 segmentEnd = this.targetPointList[i + 1];
				float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, pos.x, pos.z);
				segmentStart = segmentEnd;
				if (sqrDistance < nearestSqrDistance)
				{
					nearestSqrDistance = sqrDistance;
					nearestIndex = i;
				}
			}
			if (this.race == null || this.race.trackType == TrackType.CIRCUIT)
			{
				segmentStart = this.targetPointList[lastIndex];
				Vector3 firstPoint = this.targetPointList[0];
				float closingSqrDistance = this.dist3(segmentStart.x, segmentStart.z, firstPoint.x, firstPoint.z, pos.x, pos.z);
				if (closingSqrDistance < nearestSqrDistance)
				{
					nearestSqrDistance = closingSqrDistance;
					nearestIndex = lastIndex;
				}
			}
			Vector3 position = Vector3.zero;
			Vector3 nearestStart = this.targetPointList[nearestIndex];
			Vector3 nearestEnd = (nearestIndex == lastIndex) ? this.targetPointList[0] : this.targetPointList[nearestIndex + 1];
			this.getTargetLinePosition(nearestStart, nearestEnd, pos, ref position);
			carPosition.pos = position;
			carPosition.nearestTargetLineIndex = nearestIndex;
		}

		/// <summary>
		/// Projects p0 onto segment l1–l2 in the horizontal plane by intersecting it with the
		/// perpendicular through p0. It returns true only when the foot lies inside the segment;
		/// otherwise p is clamped to the nearer end, or set to l1 when the segment has no length.
		/// Inside, p keeps the caller's y.
		/// </summary>
		private bool getTargetLinePosition(Vector3 l1, Vector3 l2, Vector3 p0, ref Vector3 p)
		{
			bool result = false;
			float perpX = p0.x + (l1.z - l2.z);
			float perpZ = p0.z - (l1.x - l2.x);
			float lineDx = l2.x - l1.x;
			float lineDz = l2.z - l1.z;
			float perpDx = perpX - p0.x;
			float denominator = (perpZ - p0.z) * lineDx - perpDx * lineDz;
			if (denominator == 0f)
			{
				p = l1;
				return result;
			}
			float lineFraction = ((perpX - p0.x) * (l1.z - p0.z) - (perpZ - p0.z) * (l1.x - p0.x)) / denominator;
			if (lineFraction < 0f)
			{
				p = l1;
			}
			else if (lineFraction > 1f)
			{
				p = l2;
			}
			else
			{
				result = true;
				p.x = l1.x + (l2.x - l1.x) * lineFraction;
				p.z = l1.z + (l2.z - l1.z) * lineFraction;
			}
			return result;
		}

		/// <summary>
		/// Squared horizontal distance from (x, y) to the segment. The projection fraction is
		/// clamped to the ends, and a zero-length segment uses the first point. For example,
		/// segment (0,0)–(10,0) and point (5,3) give 9.
		/// </summary>
		private float dist3(float x1, float y1, float x2, float y2, float x, float y)
		{
			float toPointX = x - x1;
			float toPointY = y - y1;
			float segmentDx = x2 - x1;
			float segmentDy = y2 - y1;
			float dot = toPointX * segmentDx + toPointY * segmentDy;
			float segmentLengthSquared = segmentDx * segmentDx + segmentDy * segmentDy;
			float fraction = -1f;
			if (segmentLengthSquared != 0f)
			{
				fraction = dot / segmentLengthSquared;
			}
			float closestX;
			float closestY;
			if (fraction < 0f)
			{
				closestX = x1;
				closestY = y1;
			}
			else if (fraction > 1f)
			{
				closestX = x2;
				closestY = y2;
			}
			else
			{
				closestX = x1 + fraction * segmentDx;
				closestY = y1 + fraction * segmentDy;
			}
			float dx = x - closestX;
			float dy = y - closestY;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// AI drivers switch lights on at DAWN, SUNSET or NIGHT and off at DAY; the player's lights
		/// are not touched.
		/// </summary>
		public void ProcessGameEvent(string eventName, string data)
		{
			if (eventName == "TimeOfDay" && this.car.Driver != null)
			{
				if (!this.car.Driver.isPlayer && (data == "DAWN" || data == "SUNSET" || data == "NIGHT"))
				{
					this.car.lightSwitch = true;
					return;
				}
				if (!this.car.Driver.isPlayer && data == "DAY")
				{
					this.car.lightSwitch = false;
				}
			}
		}

		/// <summary>
		/// A NewLap event naming this AI driver triggers a full PitWork.
		/// </summary>
		public void ProcessRaceEvent(string eventName, string data)
		{
			if (eventName == "NewLap" && this.driver != null && data == this.driver.Name && !this.driver.isPlayer)
			{
				this.PitWork(true);
			}
		}

		/// <summary>
		/// Tops up an AI car between laps. Fuel below 10 gains 15; oil is refilled; water is filled
		/// to 90%; tire condition is raised to at least 0.7. A full update also restores worn
		/// parts, each with its own threshold and restore value (brakes below 0.8 go to 0.9).
		/// </summary>
		public void PitWork(bool fullupdate = true)
		{
			if (this.car.fuel != null && this.car.fuel.Amount < 10f)
			{
				this.car.fuel.Amount += 15f;
			}
			if (this.car.oil != null && (this.car.oil.Amount < (double)this.car.oil.MaxAmount * 0.9 || this.car.oil.Modifier < 0.9f))
			{
				this.car.oil.Amount = this.car.oil.MaxAmount;
				this.car.oil.Modifier = 0.9f;
			}
			if (this.car.water != null && (double)this.car.water.Amount < (double)this.car.water.maxAmount * 0.9)
			{
				this.car.water.Amount = this.car.water.maxAmount * 0.9f;
			}
			if (this.car.tires != null && this.car.tires.Count != 0)
			{
				foreach (Tire tire in this.car.tires)
				{
					if (tire.Modifier < 0.7f)
					{
						tire.Modifier = 0.7f;
					}
					tire.Refill(-1f);
				}
			}
			if (fullupdate)
			{
				if (this.car.body != null && this.car.body.Modifier < 0.9f)
				{
					this.car.body.Modifier = 0.95f;
				}
				if (this.car.airfilter != null && this.car.airfilter.Modifier < 0.8f)
				{
					this.car.airfilter.Modifier = 0.9f;
				}
				if (this.car.motor != null && this.car.motor.Modifier < 0.9f)
				{
					this.car.motor.Modifier = 0.9f;
				}
				if (this.car.ignition != null && this.car.ignition.Modifier < 0.9f)
				{
					this.car.ignition.Modifier = 0.9f;
				}
				if (this.car.gearBox != null && this.car.gearBox.Modifier < 0.9f)
				{
					this.car.gearBox.Modifier = 0.9f;
				}
				if (this.car.steering != null && this.car.steering.Modifier < 0.9f)
				{
					this.car.steering.Modifier = 0.9f;
				}
				if (this.car.clutchPlate != null && this.car.clutchPlate.Modifier < 0.8f)
				{
					this.car.clutchPlate.Modifier = 0.8f;
				}
				if (this.car.brakes != null && this.car.brakes.Count != 0)
				{
					foreach (Brake wheelBrake in this.car.brakes)
					{
						if (wheelBrake.Modifier < 0.8f)
						{
							wheelBrake.Modifier = 0.9f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears forces and controls and puts the car in gear 1. For AI cars, any part below 0.7
		/// is restored to 0.88 (Electric, Hull, Cooling) or 0.8; fluids are refilled and the motor,
		/// fluid and radiator temperatures are set to 85.
		/// </summary>
		private void FixCar()
		{
			if (this.car != null)
			{
				this.car.RemoveForces();
				this.car.acceleration = 0f;
				this.car.handbrake = 0f;
				this.car.SteerAngle = 0f;
				this.car.Gear = 1;
				if (!this.car.Driver.isPlayer)
				{
					foreach (VComp part in this.car.parts)
					{
						if (part.Modifier < 0.7f)
						{
							part.Modifier = ((part.subsystem == SubSystem.Electric || part.subsystem == SubSystem.Hull || part.subsystem == SubSystem.Cooling) ? 0.88f : 0.8f);
						}
						if (part.Id == VComponent.Motor)
						{
							((Motor)part).temperature = 85f;
						}
						else if (part.Id == VComponent.Water)
						{
							Water water = (Water)part;
							water.Amount = water.maxAmount;
							water.temperature = 85f;
						}
						else if (part.Id == VComponent.Oil)
						{
							Oil oil = (Oil)part;
							oil.Amount = oil.MaxAmount;
							oil.temperature = 85f;
						}
						else if (part.Id == VComponent.Radiator)
						{
							((Radiator)part).temperature = 85f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Target sphere colours: blue when driving normally, red when overtaking, yellow when
		/// waiting; a red line joins the car to its midline point.
		/// </summary>
		public void OnDrawGizmos()
		{
			if (this.car != null && this.mode != AIMode.Player && this.mode != AIMode.Reset && this.driver != null)
			{
				Gizmos.color = Color.blue;
				if (this.driver.overtakeLeft || this.driver.overtakeRight)
				{
					Gizmos.color = Color.red;
				}
				if (this.overtakeWait)
				{
					Gizmos.color = Color.yellow;
				}
				Gizmos.DrawSphere(TerrainTools.GetGroundPosition(this.targetPointPos), 0.5f);
				Gizmos.color = Color.red;
				Gizmos.DrawLine(this.car.transform.position, this.driver.positionOnMidline);
			}
		}

		private float distanceToMovingWP = 1f;
		public float npcSkill = 1f;
		/// <summary>
		/// −1 means unset; SetMovingWaypoint then takes the active waypoint's index, and mode
		/// changes set it back to −1.
		/// </summary>
		private int lastTargetIndex = -1;
		/// <summary>
		/// Half-width measured from the midline; replaced on Ready from the race's track width.
		/// </summary>
		private float laneWidth = 3f;
		private float freeLaneWidth = 3f;
		private float carLength = 6.5f;
		private float carWidth = 3.5f;
		/// <summary>
		/// Lowest target speed in race driving, and the threshold below which an opponent counts as
		/// very slow.
		/// </summary>
		private float minRequiredSpeed = 40f;
		private float minSpeedDifference = 10f;
		private int resetStuckCount = 300;
		private List<AIWaypoint> waypointList = new List<AIWaypoint>();
		private List<Vector3> targetPointList = new List<Vector3>();
		private bool steer = true;
		/// <summary>
		/// float.MaxValue means no car alongside yet this tick; CheckOpponents resets it to this
		/// before scanning.
		/// </summary>
		private float opponentOnSideDist = float.MaxValue;
		private float opponentOnSideDistSign = float.MaxValue;
		private float opponentOnSideFWDist = float.MaxValue;
		private AIMode mode;

		/// <summary>
		/// Reused holder for the car front's projection on the target line and the start index of
		/// the nearest segment.
		/// </summary>
		public class CarPosition
		{
			public Vector3 pos;

			public int nearestTargetLineIndex;

			public CarPosition()
			{
				this.pos = new Vector3(0f, 0f, 0f);
				this.nearestTargetLineIndex = 0;
			}
		}
	}
}
