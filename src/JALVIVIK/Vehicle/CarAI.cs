using JALVIVIK.DirtyRace;
using JALVIVIK.SurfaceMapLegacy;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{

	public class CarAI : MonoBehaviour
	{
		public static float resetDistanceFactor=1f;
		public bool enableWPCorrection = true;
		private CarAI.CarPosition carPosition;
		private Vector3 wpLinePos;
		private float sideDistFromWP;
		public CarLogic car;
		public bool emergency;
		public float speed;
		public float prevSpeed;
		public float desiredSpeed;
		public float wpSpeed;
		public float freeDistance;
		public float brakingDistance;
		public float acceleration;
		public float brake;
		private float slide;
		public AIWaypoint activeWaypoint;
		private AIWaypoint previousActiveWaypoint;
		private Vector3 activeWPPos;
		private Vector3 prevWPPos;
		private AIMode oldmode;
		public Vector3 targetWPPos;
		public Vector3 targetPointPos;
		private Vector3 prevTargetPoint;
		private float lookForwardDistance;
		private float safeOvertakeDistance;
		private float minOvertakeDistance;
		private float maxPositionOnTrack;
		public Driver opponentToOvertake;
		private CarLogic opponentCar;
		public CarAI opponentAI;
		private bool forceCalcMovingWP;
		public Driver opponentFW;
		private Driver opponentOnSide;
		private bool overtakeInProgress;
		public bool overtakeWait;
		public bool followMode;
		public int lastForcedSide;
		private List<Tire> tires;
		private Race race;
		private float actualTireStiffness;
		private int stuckCount;
		private Steering steering;
		private GearBox gBox;
		private Driver driver;
		private bool opponentToCloseFW;
		private bool opponentToCloseSW;
		private bool isFrontWheelDrive;
		private AIWaypoint nextBrakepoint;
		public float targetSpeed;
		private float oppRealCarWidth;
		private float opponentDistSW;
		private float opponentDistSWSign;
		private float opponentDistFW;
		public bool IsOvertaking
		{
			get
			{
				return this.overtakeInProgress && !this.overtakeWait;
			}
		}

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
					this.driver = this.car.Driver;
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
							if (this.race.trackWidth > 0f)
							{
								this.laneWidth = this.race.trackWidth * 0.9f / 2f;
							}
							this.freeLaneWidth = this.laneWidth;
						}
						break;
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
						if (this.car.motor != null && this.car.motor.state != MotorState.Idle && this.car.Ignition)
						{
							this.car.Ignition = false;
						}
						if (!this.car.Ignition)
						{
							this.car.Ignition = true;
						}
						if (!this.driver.isPlayer)
						{
							this.PitWork(false);
						}
						this.SetActiveWaypoint();
						this.GetTires();
						break;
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
					this.mode = value;
					this.car.Event(UpdateCommand.InternalCommand, 10f, (int)this.mode, VComponent.All, SubSystem.None);
				}
			}
		}

		public void Awake()
		{
			this.waypointList = new List<AIWaypoint>();
			this.targetPointList = new List<Vector3>();
			this.car = base.gameObject.GetComponent<CarLogic>();
			this.race = RaceManager.Instance.Race;
			this.carPosition = new CarAI.CarPosition();
			this.mode = AIMode.Parking;
		}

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

		public void OnDisable()
		{
			GM.OnRaceEvent-=this.ProcessRaceEvent;;
			GM.OnGameEvent -= this.ProcessGameEvent;
		}

		private void GetTires()
		{
			string[] array = new string[]
			{
				"SuspensionMountFL",
				"SuspensionMountFR",
				"SuspensionMountRL",
				"SuspensionMountRR"
			};
			this.tires = new List<Tire>();
			string[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				string guid = array2[i];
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
				foreach (AIWaypoint current in this.waypointList)
				{
				}
			}
		}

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
				foreach (Transform transform in wpList.transform)
				{
					AIWaypoint component = transform.gameObject.GetComponent<AIWaypoint>();
					if (component != null && this.waypointList != null)
					{
						component.index = this.waypointList.Count;
						this.waypointList.Add(component);
					}
				}
				for (int i = 0; i < this.waypointList.Count; i++)
				{
					AIWaypoint aIWaypoint = this.waypointList[i];
					int num = (this.race.trackType == TrackType.CIRCUIT) ? this.waypointList.Count : (this.waypointList.Count - i);
					float distanceFromMidline = 0f;
					aIWaypoint.positionOnTrack = this.GetPositionOnTrack(aIWaypoint.transform.position, ref distanceFromMidline);
					aIWaypoint.distanceFromMidline = distanceFromMidline;
					for (int j = 0; j < num; j++)
					{
						AIWaypoint aIWaypoint2 = this.waypointList[(j + i) % this.waypointList.Count];
						if (aIWaypoint2 != null && aIWaypoint2.speed > -1f && aIWaypoint2 != aIWaypoint)
						{
							aIWaypoint.nextBrakepoint = aIWaypoint2;
							break;
						}
					}
				}
			}
			this.SetTargetpoints();
		}

		public float GetPositionOnTrack(Vector3 position, ref float distanceFromMidline)
		{
			if (this.car != null && this.car.Driver.Midline != null && this.car.Driver.Midline.Length != 0)
			{
				Midpoint[] midline = this.car.Driver.Midline;
				float num = 3.40282347E+38f;
				int num2 = -1;
				int num3 = midline.Length;
				Vector3 position2 = midline[0].position;
				for (int i = 0; i < num3 - 1; i++)
				{
					Vector3 position3 = midline[i + 1].position;
					float num4 = this.dist3(position2.x, position2.z, position3.x, position3.z, position.x, position.z);
					if (num4 < num)
					{
						num = num4;
						num2 = i;
					}
					position2 = position3;
				}
				if (this.driver.trackType == TrackType.CIRCUIT)
				{
					position2 = midline[num3 - 1].position;
					Vector3 position3 = midline[0].position;
					float num5 = this.dist3(position2.x, position2.z, position3.x, position3.z, position.x, position.z);
					if (num5 < num)
					{
						num = num5;
						num2 = num3 - 1;
					}
				}
				Vector3 vector = Vector3.zero;
				Vector3 position4 = midline[num2].position;
				int num6 = (num2 == num3 - 1) ? 0 : (num2 + 1);
				Vector3 position5 = midline[num6].position;
				position4.y = 0f;
				position5.y = 0f;
				position.y = 0f;
				CarLogic.getMidlinePosition(position4, position5, position, ref vector);
				distanceFromMidline = Vector2.Distance(new Vector2(vector.x, vector.z), new Vector2(position.x, position.z)) * Mathf.Sign((position5.x - position4.x) * (position.z - position4.z) - (position5.z - position4.z) * (position.x - position4.x));
				return midline[num2].distance + Vector3.Distance(position4, vector);
			}
			return 0f;
		}

		public void SetTargetpoints()
		{
			this.targetPointList.Clear();
			if (this.targetPointList != null && this.waypointList.Count > 0)
			{
				for (int i = 0; i < this.waypointList.Count; i++)
				{
					AIWaypoint aIWaypoint = this.waypointList[i];
					this.targetPointList.Add(TerrainTools.GetGroundPosition(aIWaypoint.transform.position));
				}
				this.activeWaypoint = ((this.waypointList.Count > 0) ? this.waypointList[0] : null);
			}
		}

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
			this.speed = Mathf.Max(0f, this.car.speed);
			this.prevSpeed = this.speed;
			this.Ai();
		}

		private void Ai()
		{
			if (this.driver == null || this.Mode == AIMode.Stop || this.Mode == AIMode.Player || this.Mode == AIMode.TowWait || this.Mode == AIMode.Towed)
			{
				return;
			}
			this.SetActiveWaypoint();
			if (this.activeWaypoint != null)
			{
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
				foreach (Tire current in this.tires)
				{
					this.actualTireStiffness += current.WheelC.sidewaysFriction.stiffness;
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
				int num = (this.activeWaypoint.index >= this.waypointList.Count) ? 0 : (this.activeWaypoint.index - 1);
				num = ((num < 0) ? 0 : num);
				this.prevWPPos = this.waypointList[num].transform.position;
			}
			this.driver.overtakeLeft = false;
			this.driver.overtakeRight = false;
			this.driver.canOvertakeLeft = false;
			this.driver.canOvertakeRight = false;
			this.overtakeWait = false;
			this.OvertakeDecision();
			if (this.overtakeInProgress)
			{
				this.Overtaking();
				this.forceCalcMovingWP = true;
			}
			if (this.steer)
			{
				this.SteerCar();
			}
			this.CalculateDesiredSpeed();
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
			if (this.speed < 5f && this.car.acceleration > 0f || this.car.IsUpside || (!this.car.IsGrounded && this.speed < 5f))
			{
				AIMode aIMode = this.mode;
				if (aIMode != AIMode.Stop && aIMode != AIMode.Reset && aIMode != AIMode.Finish && this.stuckCount++ > this.resetStuckCount)
				{
					this.stuckCount = 0;
					this.Mode = AIMode.Reset;
				}
			}
		}

		public float GetMidDistanceFrom(float objectPositionOnTrack)
		{
			float num = this.driver.positionOnTrack;
			float num2 = objectPositionOnTrack - num;
			if (num2 < -this.carLength)
			{
				num2 = this.maxPositionOnTrack + num2;
			}
			return num2;
		}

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
				bool flag = true;
				float num = 3.40282347E+38f;
				for (int i = 0; i < this.race.drivers.Count; i++)
				{
					Driver driver = this.race.drivers[i];
					if (driver != null && driver.car != null && driver != this.driver)
					{
						float num2 = -this.GetMidDistanceFrom(driver.positionOnTrack);
						float num3 = (driver.car.Driver.isPlayer ? 250f : 150f) * resetDistanceFactor;
						num3 *= (this.driver.isPlayer ? 0.3f : 1f);
						if (num2 > -this.carLength && num2 < num3 && driver.car.speed > 20f)
						{
							num = ((num2 < num) ? num2 : num);
							flag = false;
						}
					}
				}
				if (!flag)
				{
					if (!this.driver.isPlayer)
					{
						this.Mode = this.oldmode;
					}
					return;
				}
				Vector3 b = this.driver.overtakeNormal * (this.laneWidth - this.carWidth * 1f);
				Vector3 vector = this.driver.positionOnMidline + b;
				Vector3 position = vector;
				bool flag2 = false;
				Vector3 b2 = (this.driver.nextMidPoint + b - vector).normalized * this.car.length;
				position -= b2 / 2f;
				// a car whose front is past a corner of the midline stands on its next midpoint: no direction to step back in
				while (!flag2 && b2 != Vector3.zero)
				{
					flag2 = true;
					foreach (Driver driver2 in this.race.drivers)
					{
						if (driver2 != this.driver && driver2 != null && driver2.car != null)
						{
							if ((driver2.car.transform.position - position).magnitude < this.carLength * 1.5f)
							{
								position -= b2;
								flag2 = false;
								break;
							}
						}
					}
				}
				Quaternion rotation = Quaternion.LookRotation(new Vector3(this.driver.overtakeNormal.z, 0f, -this.driver.overtakeNormal.x));
				this.car.SetPosition(position, rotation, 0f);
			}
			else
			{
				this.car.SetPosition(base.transform.position, Quaternion.Euler(0f, base.transform.rotation.eulerAngles.y, 0f), 0f);
			}
			this.FixCar();
			this.Mode = this.oldmode;
		}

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
					this.nextBrakepoint = ((this.activeWaypoint.brake > 0f) ? this.activeWaypoint : this.activeWaypoint.nextBrakepoint);
					return;
				}
			}
			else
			{
				float midDistanceFrom = this.GetMidDistanceFrom(this.nextBrakepoint.positionOnTrack);
				if (midDistanceFrom < 0f && this.nextBrakepoint.nextBrakepoint != null)
				{
					this.nextBrakepoint = this.nextBrakepoint.nextBrakepoint;
				}
			}
		}

		private void SetMovingWaypoint()
		{
			if (this.carPosition == null || this.driver == null || this.activeWaypoint == null)
			{
				return;
			}
			int num = this.activeWaypoint.index;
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
				this.lastTargetIndex = num;
			}
			AIWaypoint aIWaypoint = this.waypointList[this.lastTargetIndex];
			if (this.activeWaypoint.lookAhead != -1f)
			{
				this.distanceToMovingWP = Mathf.Max(this.activeWaypoint.lookAhead, 5f);
			}
			else if (this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || aIWaypoint.leftCurve || aIWaypoint.rightCurve)
			{
				this.distanceToMovingWP = Mathf.Lerp(10f, 25f, this.speed / 200f);
			}
			else
			{
				this.distanceToMovingWP = Mathf.Lerp(30f, 80f, this.speed / 200f);
			}
			this.lookForwardDistance = Mathf.Min(this.distanceToMovingWP * 3f, 50f);
			if (this.overtakeInProgress && this.race.trackType != TrackType.STAGE)
			{
				if (this.driver.leftCurve || this.driver.rightCurve)
				{
					this.freeLaneWidth = (((this.driver.rightCurve && this.driver.overtakeRight) || (this.driver.leftCurve && this.driver.overtakeLeft)) ? this.laneWidth : (this.laneWidth * 0.55f));
				}
			}
			float num2 = Vector2.Distance(new Vector2(this.prevTargetPoint.x, this.prevTargetPoint.z), new Vector2(pos.x, pos.z));
			if (this.forceCalcMovingWP || this.distanceToMovingWP > num2)
			{
				while (true)
				{
					this.targetWPPos = this.targetPointList[num];
					if (Vector2.Distance(new Vector2(this.targetWPPos.x, this.targetWPPos.z), new Vector2(pos.x, pos.z)) >= this.distanceToMovingWP)
					{
						this.lastTargetIndex = num;
						this.forceCalcMovingWP = false;
						Vector3 b = this.targetWPPos - pos;
						b.y = 0f;
						this.targetWPPos = pos + b.normalized * this.distanceToMovingWP;
						this.SetTargetPos(this.targetWPPos, 5f);
						return;
					}
					num++;
					if (num == this.targetPointList.Count)
					{
						if (this.race.trackType == TrackType.STAGE)
						{
							break;
						}
						num = 0;
					}
				}
			}
		}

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
			float num = 3.40282347E+38f;
			this.opponentToCloseFW = false;
			this.opponentToCloseSW = false;
			this.opponentOnSideDist = 3.40282347E+38f;
			this.opponentOnSideDistSign = 3.40282347E+38f;
			Driver driver = this.opponentFW;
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
					Driver driver2 = this.race.drivers[i];
					if (!(driver2.car == null) && driver2 != this.driver)
					{
						CarLogic carLogic = driver2.car;
						float length = carLogic.length;
						float width = carLogic.width;
						float sideDistance = this.GetSideDistance(carLogic, this.driver.car, false);
						float num2 = this.GetMidDistanceFrom(driver2.positionOnTrack);
						float num3 = Mathf.Abs(sideDistance);
						float num4 = this.carWidth * 1.5f;
						float num5 = length;
						float num6 = (this.carWidth + width) / 2f;
						float num7 = num6 + 0.5f;
						float num8 = carLogic.speed;
						if ((driver2.opponentToOvertake != this.driver && !driver2.isPlayer) || !(num2 < 0f))
						{
							if (num2 < 100f && this.lookForwardDistance < num2 && num8 < this.minRequiredSpeed && num8 < this.speed - 25f)
							{
								this.lookForwardDistance = num2 + 10f;
							}
							if (num2 > -this.carLength && num2 < this.lookForwardDistance)
							{
								if (num3 < num4 || driver2 == this.opponentToOvertake)
								{
									if (num3 < num7)
									{
										if (num2 > -this.carLength && num2 < num)
										{
											this.opponentFW = driver2;
											num = num2;
											this.opponentDistFW = num2;
											this.opponentDistSW = num3;
											this.opponentDistSWSign = sideDistance;
											float requiredBrakingDistance = this.GetRequiredBrakingDistance(this.speed, num8);
											this.freeDistance = (driver2.car.transform.position - base.transform.position).magnitude;
											if (requiredBrakingDistance >= this.freeDistance && driver2.Speed < this.minRequiredSpeed && num3 < num6)
											{
												this.emergency = true;
											}
											if (num2 < num5 && num3 < num6)
											{
												this.emergency = false;
												this.opponentToCloseFW = true;
												float num9 = 0.5f;
												if (sideDistance < -num9)
												{
													this.driver.blockedLeft = true;
													this.driver.blockedRight = false;
												}
												else if (sideDistance > num9)
												{
													this.driver.blockedLeft = false;
													this.driver.blockedRight = true;
												}
												else
												{
													float num10 = this.laneWidth - driver2.distanceFromMidline;
													float num11 = this.laneWidth + driver2.distanceFromMidline;
													if (num10 > num11)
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
									else if (num3 < this.opponentOnSideDist)
									{
										float num12 = 0.5f;
										if (sideDistance < -num12)
										{
											this.driver.blockedLeft = true;
											this.driver.blockedRight = false;
										}
										else if (sideDistance > num12)
										{
											this.driver.blockedLeft = false;
											this.driver.blockedRight = true;
										}
										else
										{
											float num13 = this.laneWidth - this.opponentToOvertake.distanceFromMidline;
											float num14 = this.laneWidth + this.opponentToOvertake.distanceFromMidline;
											if (num13 < width + this.carWidth)
											{
												this.driver.blockedLeft = true;
											}
											if (num14 < width + this.carWidth)
											{
												this.driver.blockedRight = true;
											}
										}
										this.opponentOnSide = driver2;
										this.opponentOnSideDist = num3;
										this.opponentOnSideDistSign = sideDistance;
										this.opponentOnSideFWDist = num2;
										if (num2 < num5 && num2 > -this.carLength)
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
			if (this.opponentOnSide != null && this.opponentOnSide == driver)
			{
				this.opponentFW = this.opponentOnSide;
			}
		}

		private float GetSideDistance(CarLogic front, CarLogic rear, bool useAbs = true)
		{
			Transform transform = front.transform;
			Vector3 vector = rear.transform.InverseTransformPoint(transform.position);
			float num = Mathf.Cos(Mathf.Atan2(vector.z, vector.x)) * vector.magnitude;
			if (!useAbs)
			{
				return num;
			}
			return Mathf.Abs(num);
		}

		private bool VectorIntersection(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3)
		{
			if (v0 == v2 || v0 == v3 || v1 == v2 || v1 == v3)
			{
				return false;
			}
			float num = v1.x - v0.x;
			float num2 = v1.y - v0.y;
			float num3 = v3.x - v2.x;
			float num4 = v3.y - v2.y;
			float num5 = num4 * num - num3 * num2;
			if (num5 == 0f)
			{
				return false;
			}
			float num6 = (num3 * (v0.y - v2.y) - num4 * (v0.x - v2.x)) / num5;
			float num7 = (num * (v0.y - v2.y) - num2 * (v0.x - v2.x)) / num5;
			return 0f <= num6 && 0f <= num7;
		}

		private void OvertakeDecision()
		{
			this.opponentToOvertake = null;
			if (this.opponentFW != null)
			{
				this.opponentToOvertake = this.opponentFW;
				this.opponentCar = this.opponentToOvertake.car;
				this.opponentAI = this.opponentCar.GetAI(false);
				this.minOvertakeDistance = this.opponentCar.length + 3f;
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
			if (this.driver == null || this.opponentToOvertake == null || this.opponentDistFW > this.safeOvertakeDistance || this.opponentDistFW < -this.carLength)
			{
				this.overtakeInProgress = false;
				this.overtakeWait = false;
				this.followMode = false;
				this.lastForcedSide = 0;
				return;
			}
			bool flag = this.lastForcedSide < 0;
			bool flag2 = this.lastForcedSide > 0;
			float num = 1f;
			this.overtakeInProgress = true;
			this.overtakeWait = false;
			float num2 = this.laneWidth - this.opponentToOvertake.distanceFromMidline - 1f;
			float num3 = this.laneWidth + this.opponentToOvertake.distanceFromMidline - 1f;
			if (this.driver.rightCurve || this.opponentToOvertake.rightCurve)
			{
				num2 -= this.carWidth;
			}
			else if (this.driver.leftCurve || this.opponentToOvertake.leftCurve)
			{
				num3 -= this.carWidth;
			}
			if (!this.opponentToOvertake.noOvertake || this.opponentCar.speed < this.speed - this.minSpeedDifference || this.opponentAI.opponentToOvertake != this.driver)
			{
				flag = (num2 > this.opponentCar.width && ((!this.driver.rightCurve || (num2 > this.carWidth && this.opponentCar.speed < this.car.speed - num)) && !this.driver.blockedLeft && ((!this.opponentToOvertake.rightCurve || (num2 > this.opponentCar.width && this.opponentCar.speed < this.car.speed - num && this.driver.rightCurve)) && !this.opponentToOvertake.blockedLeft) && (this.opponentDistFW > 0f || this.opponentDistSWSign > 0f)));
				flag2 = (num3 > this.opponentCar.width && ((!this.driver.leftCurve || (this.driver.leftCurve && num3 > this.carWidth && this.opponentCar.speed < this.car.speed - num)) && !this.driver.blockedRight && ((!this.opponentToOvertake.leftCurve || (num3 > this.opponentCar.width && this.opponentCar.speed < this.car.speed - num && this.driver.leftCurve)) && !this.opponentToOvertake.blockedRight) && (this.opponentDistFW > 0f || this.opponentDistSWSign < 0f)));
				this.driver.canOvertakeLeft = flag;
				this.driver.canOvertakeRight = flag2;
			}
			if (this.emergency && !flag && !flag2)
			{
				flag = (this.lastForcedSide <= 0 && !this.driver.blockedLeft);
				flag2 = (this.lastForcedSide >= 0 && !this.driver.blockedRight);
			}
			if (this.opponentToCloseFW && !flag && !flag2)
			{
				flag = this.driver.blockedRight;
				flag2 = this.driver.blockedLeft;
				if (this.opponentToOvertake.AI == AIMode.Player)
				{
					this.car.hornSwitch = true;
				}
			}
			else if (this.opponentToOvertake.AI == AIMode.Player)
			{
				this.car.hornSwitch = false;
			}
			if (flag && flag2)
			{
				float num4 = 0.5f;
				if ((this.lastForcedSide == 1 && this.opponentDistSWSign > num4) || (this.opponentDistSWSign > 0f && this.lastForcedSide == 0) || (this.opponentDistSWSign > -num4 && this.lastForcedSide == -1))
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
				this.driver.overtakeLeft = flag;
				this.driver.overtakeRight = flag2;
				this.lastForcedSide = 0;
				if (flag)
				{
					this.lastForcedSide = -1;
					return;
				}
				if (flag2)
				{
					this.lastForcedSide = 1;
					return;
				}
			}
		}

		private void Overtaking()
		{
			float speed = this.opponentCar.speed;
			float width = this.opponentCar.width;
			float length = this.opponentCar.length;
			bool flag = this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || this.opponentToOvertake.leftCurve || this.opponentToOvertake.rightCurve;
			float num = (width + this.carWidth) / 2f;
			float num3 = this.laneWidth - this.opponentToOvertake.distanceFromMidline;
			float num4 = this.laneWidth + this.opponentToOvertake.distanceFromMidline;
			bool flag2 = (this.activeWaypoint.leftCurve && this.driver.distanceFromMidline < 0f) || (this.activeWaypoint.rightCurve && this.driver.distanceFromMidline < 0f);
			bool flag3 = (this.opponentDistSWSign > 0f && this.driver.overtakeLeft) || (this.opponentDistSWSign < 0f && this.driver.overtakeRight);
			float num5 = this.carWidth + 1f;
			int num6 = (!this.driver.overtakeLeft && !this.driver.overtakeRight) ? 0 : (this.driver.overtakeLeft ? -1 : 1);
			float num7 = this.laneWidth - this.opponentToOvertake.distanceFromMidline * (float)(-num6);
			if (!flag3)
			{
				num5 += this.opponentDistSW + 1f;
			}
			if (this.emergency || this.opponentToCloseFW || speed < this.minRequiredSpeed || speed < this.speed - this.minSpeedDifference)
			{
				this.safeOvertakeDistance *= 3f;
				num5 += 2f;
			}
			if (this.emergency || this.opponentToCloseFW)
			{
				bool flag4 = this.driver.canOvertakeLeft ? this.driver.canOvertakeLeft : (!this.driver.blockedLeft);
				bool flag5 = this.driver.canOvertakeRight ? this.driver.canOvertakeRight : (!this.driver.blockedRight);
				if (speed < this.speed - 25f || this.opponentDistFW < length / 2f || (this.opponentDistFW - length < 1f && speed < this.minRequiredSpeed))
				{
					this.overtakeWait = false;
					if (!(flag4 || flag5) || (flag4 && flag5))
					{
						flag5 = this.opponentDistSWSign < 0f;
						flag4 = !flag5;
					}
					this.driver.overtakeLeft = flag4;
					this.driver.overtakeRight = flag5;
				}
				else
				{
					this.overtakeWait = true;
				}
			}
			else if (this.mode == AIMode.Finish && this.race.trackType == TrackType.CIRCUIT && speed > this.minRequiredSpeed)
			{
				this.overtakeWait = true;
			}
			else if (num6 == 0)
			{
				this.overtakeWait = true;
			}
			else if (this.opponentDistSW < num && ((this.driver.overtakeRight && this.driver.distanceFromMidline < -this.laneWidth) || (this.driver.overtakeLeft && this.driver.distanceFromMidline > this.laneWidth)))
			{
				this.overtakeWait = true;
			}
			else if (this.opponentDistFW > this.safeOvertakeDistance || num7 < num5)
			{
				this.overtakeWait = true;
			}
			else if (this.opponentToOvertake.noOvertake && ((speed > this.targetSpeed - this.minSpeedDifference && this.speed > speed + 15f) || flag))
			{
				this.overtakeWait = true;
			}
			else if (this.opponentDistFW < this.safeOvertakeDistance && this.opponentCar.speed > this.targetSpeed - 10f && ((this.activeWaypoint.leftCurve && this.driver.overtakeRight && (this.driver.blockedRight || this.opponentToOvertake.blockedRight || this.driver.distanceFromMidline > this.opponentToOvertake.distanceFromMidline || num4 < 6f)) || (this.activeWaypoint.rightCurve && this.driver.overtakeLeft && (this.driver.blockedLeft || this.opponentToOvertake.blockedLeft || this.driver.distanceFromMidline < this.opponentToOvertake.distanceFromMidline || num3 < 6f))))
			{
				this.overtakeWait = true;
			}
			else if (flag && this.opponentToOvertake.IsOvertaking)
			{
				this.overtakeWait = true;
			}
			else if (flag2 && this.opponentDistFW > this.minOvertakeDistance && this.opponentDistSW < num && this.speed - speed < this.minSpeedDifference)
			{
				this.overtakeWait = true;
			}
			if (!this.overtakeWait)
			{
				this.followMode = false;
				Vector3 vector = Vector3.zero;
				float num8 = (num5 + 1f) * (float)num6;
				float num9 = (this.opponentDistFW < length) ? this.carLength : (flag3 ? this.opponentDistFW : (this.opponentDistFW - length / 2f));
				float num10 = 5f;
				if (this.opponentToCloseFW)
				{
					if (this.opponentDistFW > length)
					{
						num9 = this.opponentDistFW - length + this.car.length / 2f;
					}
					num10 = 6f;
				}
				else if ((this.activeWaypoint.leftCurve && this.driver.overtakeRight) || (this.activeWaypoint.rightCurve && this.driver.overtakeLeft))
				{
					num9 *= 1.5f;
					num10 = 1f;
				}
				else if (this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve)
				{
					num9 *= 1.4f;
					num10 = 1f;
				}
				if (this.emergency)
				{
					num8 *= 1.8f;
					num10 = 6f;
				}
				Vector3 position = base.transform.position;
				position.y = 0f;
				vector = position + base.transform.forward * num9 + base.transform.right * num8;
				this.SetTargetPos(vector, num10);
				return;
			}
			this.lastForcedSide = 0;
			float num11 = (this.safeOvertakeDistance - this.minOvertakeDistance) / 2f;
			if (this.opponentDistFW - length < num11 || this.speed > speed * 1.5f || this.opponentToCloseFW || this.followMode)
			{
				this.MatchingSpeed(this.opponentToOvertake, this.opponentDistFW - length, -5f);
			}
		}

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

		private void SteerCar()
		{
			Vector3 vector = base.transform.InverseTransformPoint(this.targetPointPos);
			float num = Mathf.Asin(vector.x / vector.magnitude) * 57.29578f;
			num /= this.steering.maxAngle;
			float num2 = 0f;
			if (this.opponentToCloseSW)
			{
				if (this.driver.blockedLeft)
				{
					num2 += 0.06f;
				}
				else if (this.driver.blockedRight)
				{
					num2 -= 0.06f;
				}
				if ((this.driver.rightCurve && num2 < 0f) || (this.driver.leftCurve && num2 > 0f))
				{
					num2 *= 0.3f;
				}
			}
			if (num2 == 0f)
			{
				float num3 = (this.driver.rightCurve || this.driver.leftCurve) ? 2.5f : 1.2f;
				if (this.freeLaneWidth < num3)
				{
					float num4 = Mathf.Sign(this.driver.distanceFromMidline);
					num2 += Mathf.Lerp(0.1f, 0f, this.freeLaneWidth / num3) * num4;
				}
				this.sideDistFromWP = 0f;
				if (this.enableWPCorrection && !this.overtakeInProgress && this.race.trackType != TrackType.STAGE && this.getTargetLinePosition(this.prevWPPos, this.activeWPPos, base.transform.position, ref this.wpLinePos))
				{
					this.sideDistFromWP = Vector3.Distance(base.transform.position, this.wpLinePos) * Mathf.Sign((this.prevWPPos.x - this.activeWPPos.x) * (base.transform.position.z - this.activeWPPos.z) - (this.prevWPPos.z - this.activeWPPos.z) * (base.transform.position.x - this.activeWPPos.x));
					if (Mathf.Abs(this.sideDistFromWP) > 0.2f)
					{
						num2 += Mathf.Clamp(this.sideDistFromWP * -0.02f, -0.1f, 0.1f);
					}
				}
			}
			this.steering.SteerAngle = num + num2;
		}

		private void CalculateDesiredSpeed()
		{
			this.freeDistance = 0f;
			if (this.activeWaypoint == null)
			{
				return;
			}
			float num = 0f;
			if (this.emergency && this.opponentToOvertake != null)
			{
				num = Mathf.Max((float)this.opponentToOvertake.car.speed - 10f, this.minRequiredSpeed / 2f);
			}
			else if (this.mode == AIMode.Finish)
			{
				if (this.race.trackType == TrackType.STAGE)
				{
					this.desiredSpeed = 0f;
					return;
				}
				num = Mathf.Clamp(this.wpSpeed * 0.5f, 0f, 80f);
			}
			AIWaypoint aIWaypoint = this.activeWaypoint;
			this.brakingDistance = 0f;
			this.freeDistance = 0f;
			if (aIWaypoint != null)
			{
				if (this.race.trackType == TrackType.STAGE && (aIWaypoint.brake == 1f || (this.nextBrakepoint != null && this.nextBrakepoint.brake == 1f)) && this.mode != AIMode.Finish)
				{
					this.wpSpeed = 600f;
				}
				else
				{
					this.wpSpeed = ((aIWaypoint.speed < 0f) ? 600f : aIWaypoint.speed);
					AIWaypoint aIWaypoint2 = this.waypointList[this.lastTargetIndex];
					if (this.mode == AIMode.Taxi || aIWaypoint.leftCurve || aIWaypoint.rightCurve || this.previousActiveWaypoint.leftCurve || this.previousActiveWaypoint.rightCurve || aIWaypoint2.leftCurve || aIWaypoint2.rightCurve)
					{
						this.wpSpeed = aIWaypoint.recordedSpeed;
					}
					if (this.nextBrakepoint != null)
					{
						float num2 = Mathf.Min(this.nextBrakepoint.recordedSpeed, this.nextBrakepoint.speed);
						if (num2 <= this.speed)
						{
							this.brakingDistance = this.GetRequiredBrakingDistance(this.speed, this.nextBrakepoint.speed);
							this.freeDistance = this.GetMidDistanceFrom(this.nextBrakepoint.positionOnTrack);
							if (this.freeDistance <= this.brakingDistance)
							{
								this.wpSpeed = num2;
							}
						}
					}
				}
			}
			if (this.mode == AIMode.Taxi)
			{
				this.desiredSpeed = Mathf.Clamp(this.wpSpeed, 5f, 600f);
			}
			else
			{
				this.desiredSpeed = Mathf.Clamp(this.wpSpeed, this.minRequiredSpeed, 600f);
			}
			if (num > 0f && this.desiredSpeed > num)
			{
				this.desiredSpeed = num;
			}
		}

		private float GetBrakeStop()
		{
			return Mathf.Clamp01(0.5f * this.car.Mass * this.car.speed * this.car.speed / this.car.MaxBrakePower);
		}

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
			float num = this.car.SurfaceFriction;
			num *= this.npcSkill;
			num *= 1200f / this.car.Mass;
			num *= this.car.frontGrip;
			if (this.overtakeInProgress && !this.overtakeWait)
			{
				num *= 1.2f;
			}
			float num2 = (currentSpeed - newSpeed) * 0.1f;
			float num3 = num2 * num2;
			return Mathf.Lerp(num3 * 2f, num3, num);
		}

		private void SetSpeed()
		{
			float fixedDeltaTime = Time.fixedDeltaTime;
			if (this.race != null && this.mode == AIMode.Finish)
			{
				if (this.race.trackType == TrackType.STAGE)
				{
					this.car.brake = ((this.car.rearSideSlide > 0.1f) ? 0.3f : 1f);
					this.car.acceleration = 0f;
				}
				else
				{
					float num = 0.1f;
					float num2 = 0.8f;
					float num3 = Mathf.Abs(this.desiredSpeed - this.speed) * Time.fixedDeltaTime;
					if (this.desiredSpeed > this.speed)
					{
						this.car.acceleration += num3 * 0.02f;
						if (this.car.acceleration > num2)
						{
							this.car.acceleration = num2;
						}
					}
					else if (this.desiredSpeed < this.speed)
					{
						this.car.acceleration -= num3;
						if (this.car.acceleration < num)
						{
							this.car.acceleration = num;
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
				this.acceleration = 0f;
				this.brake = Mathf.Lerp(0.5f, 1f, this.speed / 100f);
				this.car.acceleration = this.acceleration;
				this.car.brake = this.brake;
				return;
			}
			float surfaceFriction = this.car.SurfaceFriction;
			float num4 = this.isFrontWheelDrive ? 0.1f : 0.05f;
			float num5 = this.isFrontWheelDrive ? 0.2f : 0.13f;
			float num6 = this.isFrontWheelDrive ? (this.car.frontGrip * surfaceFriction) : (this.car.rearGrip * surfaceFriction);
			bool flag = this.car.Surface == SurfaceType.ROAD || this.car.Surface == SurfaceType.RACETARMAC;
			float num7 = (this.speed > 1f) ? this.speed : 1f;
			float num8 = flag ? (0.3f * (120f / num7)) : (0.3f * (200f / num7));
			if (this.race.trackType != TrackType.STAGE || (this.car.TireType != Tire.TireType.drag && this.car.Surface != SurfaceType.SALTLAKE))
			{
				if (this.isFrontWheelDrive)
				{
					if (!flag)
					{
						num4 = 0.65f;
						num5 = 0.55f;
					}
					else if (this.car.Surface == SurfaceType.RACETARMAC)
					{
						num4 = 0.1f;
						num5 = 0.18f;
					}
				}
				else if (this.car.Surface == SurfaceType.RACETARMAC)
				{
					num4 = 0.1f;
					num5 = 0.11f;
				}
				else if (this.car.Surface != SurfaceType.ROAD)
				{
					num4 = 0.28f;
					num5 = 0.2f;
				}
			}
			else
			{
				num4 = 1f;
				num5 = 1f;
				this.targetSpeed = Mathf.Max(this.minRequiredSpeed, this.desiredSpeed);
			}
			num4 *= this.car.frontGrip * surfaceFriction;
			num5 *= this.car.rearGrip * surfaceFriction;
			float num9 = Mathf.Abs(this.car.SteerAngle);
			this.slide = 0f;
			if (this.car.rearSideSlide > num5)
			{
				this.slide = Mathf.Clamp01(num5 / this.car.rearSideSlide);
			}
			if (this.car.frontSideSlide > num4)
			{
				this.slide = Mathf.Clamp01((this.slide + num4 / this.car.frontSideSlide) / 2f);
			}
			this.targetSpeed = ((this.mode != AIMode.Taxi) ? Mathf.Max(this.minRequiredSpeed, this.desiredSpeed) : this.desiredSpeed);
			if (this.opponentToCloseFW && this.overtakeInProgress && this.overtakeWait)
			{
				this.car.brake = 1f;
				this.car.acceleration = 0f;
			}
			else if (this.speed < this.targetSpeed && this.gBox != null && !this.gBox.Shifting)
			{
				this.car.brake = 0f;
				if (this.car.speed > this.minRequiredSpeed && (num9 > num8 || (this.slide > 0f && (this.freeLaneWidth < 0.5f || (this.freeLaneWidth < 2.5f && (this.driver.leftCurve || this.driver.rightCurve)) || this.sideDistFromWP > 4f))))
				{
					float num11 = 1f;
					if (!this.isFrontWheelDrive)
					{
						num11 = Mathf.Lerp(1f, 0.8f, num9);
					}
					num11 *= num6;
					num11 *= this.npcSkill;
					if ((this.activeWaypoint.rightCurve && this.driver.distanceFromMidline > 0f) || (this.activeWaypoint.leftCurve && this.driver.distanceFromMidline < 0f))
					{
						if (this.isFrontWheelDrive)
						{
							num11 *= Mathf.Lerp(1f, 0.85f, this.slide);
						}
						else
						{
							num11 *= Mathf.Lerp(1f, 0.45f, this.slide);
						}
					}
					if (this.enableWPCorrection && !this.overtakeInProgress && this.race.trackType != TrackType.STAGE)
					{
						num11 *= Mathf.Lerp(1f, 0.5f, this.sideDistFromWP / 3f);
					}
					if (this.mode == AIMode.Taxi)
					{
						float num12 = (this.activeWaypoint.recordedSpeed - this.car.speed) / this.activeWaypoint.recordedSpeed;
						this.car.acceleration = Mathf.Lerp(this.car.acceleration, 1f, num12 * fixedDeltaTime);
					}
					else
					{
						this.car.acceleration = this.acceleration * num11;
					}
					if (this.car.acceleration < 0.1f)
					{
						this.car.clutch = 1f;
					}
				}
				else
				{
					float num13 = 1f;
					if (num9 < 0.2f || (this.race.trackType == TrackType.STAGE && (this.car.TireType == Tire.TireType.drag || this.car.Surface == SurfaceType.SALTLAKE)))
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
							float num14 = (this.activeWaypoint.recordedSpeed - this.car.speed) / this.activeWaypoint.recordedSpeed;
							this.car.acceleration = Mathf.Lerp(this.car.acceleration, 1f, num14 * fixedDeltaTime);
						}
						else
						{
							this.car.acceleration = 1f;
						}
					}
					else
					{
						num13 = Mathf.Lerp(1f, 50f, this.slide);
						if (this.overtakeInProgress && this.overtakeWait)
						{
							num13 *= 1.2f;
						}
						if (!flag)
						{
							num13 *= ((this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve) ? 1.45f : 1.15f);
						}
						if (this.slide > 0.1f || this.driver.leftCurve || this.driver.rightCurve)
						{
							this.car.acceleration = Mathf.Lerp(1f, 0.1f, this.speed / this.targetSpeed * num13 * fixedDeltaTime * 2f);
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
				float num15 = Mathf.Min(this.freeDistance / ((this.brakingDistance == 0f) ? 1f : this.brakingDistance), 1f);
				float num16 = (this.targetSpeed < 1f) ? 1f : this.targetSpeed;
				float num17 = this.speed / num16;
				if (num16 + 5f > this.speed && num15 > 0.9f)
				{
					this.car.acceleration = Mathf.Lerp(this.car.acceleration, 0f, num17 * fixedDeltaTime);
					this.car.brake = 0f;
				}
				else
				{
					this.car.acceleration = 0f;
					this.car.brake = this.brake;
					if (num9 > 0.15f || this.driver.leftCurve || this.driver.rightCurve || this.slide > 0.2f)
					{
						if (this.speed > num16)
						{
							this.car.brake = Mathf.Lerp(this.brake, 0.8f, surfaceFriction * (1f - this.slide) * num17);
						}
					}
					else
					{
						this.car.brake = Mathf.Lerp(this.brake, 1f, surfaceFriction * (1f - this.slide) * num17 * (1f - num15));
					}
				}
				if (this.car.brake > this.activeWaypoint.recordedBrake && this.targetSpeed < this.speed && this.activeWaypoint.recordedBrake > 0f)
				{
					this.car.brake = this.activeWaypoint.recordedBrake;
				}
			}
			this.car.handbrake = 0f;
			if (this.car.brake < 0.12f)
			{
				this.car.brake = 0f;
			}
			else if (num9 > 0.1f)
			{
				this.car.brake *= Mathf.Lerp(1f, 1f - num9, fixedDeltaTime);
			}
			this.acceleration = this.car.acceleration;
			this.brake = this.car.brake + this.car.handbrake;
			this.prevSpeed = this.speed;
		}

		private float ActiveWaypointMidlineDistance()
		{
			float num = 3.40282347E+38f;
			int num2 = -1;
			Vector3 position = this.activeWaypoint.transform.position;
			for (int i = 0; i < this.driver.Midline.Length - 1; i++)
			{
				Vector3 position2 = this.driver.Midline[i].position;
				Vector3 position3 = this.driver.Midline[i + 1].position;
				float num3 = this.dist3(position2.x, position2.z, position3.x, position3.z, position.x, position.z);
				if (num3 < num)
				{
					num = num3;
					num2 = i;
				}
			}
			if (this.driver.trackType == TrackType.CIRCUIT)
			{
				Vector3 position4 = this.driver.Midline[this.driver.Midline.Length - 1].position;
				Vector3 position5 = this.driver.Midline[0].position;
				float num4 = this.dist3(position4.x, position4.z, position5.x, position5.z, position.x, position.z);
				if (num4 < num)
				{
					num = num4;
					num2 = this.driver.Midline.Length - 1;
				}
			}
			Vector3 vector = Vector3.zero;
			Vector3 position6 = this.driver.Midline[num2].position;
			int num5 = (num2 == this.driver.Midline.Length - 1) ? 0 : (num2 + 1);
			Vector3 position7 = this.driver.Midline[num5].position;
			position6.y = 0f;
			position7.y = 0f;
			position.y = 0f;
			CarLogic.getMidlinePosition(position6, position7, position, ref vector);
			return Vector2.Distance(new Vector2(vector.x, vector.z), new Vector2(position.x, position.z)) * Mathf.Sign((position7.x - position6.x) * (position.z - position6.z) - (position7.z - position6.z) * (position.x - position6.x));
		}

		private float GetSignedAngle(Quaternion q1, Quaternion q2)
		{
			Vector3 vector = q1 * Vector3.forward;
			Vector3 vector2 = q2 * Vector3.forward;
			float y = Mathf.Atan2(vector.x, vector.z) * 57.29578f;
			float y2 = Mathf.Atan2(vector2.x, vector2.z) * 57.29578f;
			return Mathf.DeltaAngle(y, y2);
		}

		private void FindCarPositionOnTargetLine(Vector3 pos, ref CarAI.CarPosition carPosition)
		{
			int num = this.targetPointList.Count - 1;
			float num2 = 3.40282347E+38f;
			int num3 = -1;
			Vector3 vector = this.targetPointList[0];
			for (int i = 0; i < num; i++)
			{
				Vector3 vector2 = this.targetPointList[i + 1];
				float num4 = this.dist3(vector.x, vector.z, vector2.x, vector2.z, pos.x, pos.z);
				vector = vector2;
				if (num4 < num2)
				{
					num2 = num4;
					num3 = i;
				}
			}
			if (this.race == null || this.race.trackType == TrackType.CIRCUIT)
			{
				vector = this.targetPointList[num];
				Vector3 vector3 = this.targetPointList[0];
				float num5 = this.dist3(vector.x, vector.z, vector3.x, vector3.z, pos.x, pos.z);
				if (num5 < num2)
				{
					num2 = num5;
					num3 = num;
				}
			}
			Vector3 position = Vector3.zero;
			Vector3 l = this.targetPointList[num3];
			Vector3 l2 = (num3 == num) ? this.targetPointList[0] : this.targetPointList[num3 + 1];
			this.getTargetLinePosition(l, l2, pos, ref position);
			carPosition.pos = position;
			carPosition.nearestTargetLineIndex = num3;
		}

		private bool getTargetLinePosition(Vector3 l1, Vector3 l2, Vector3 p0, ref Vector3 p)
		{
			bool result = false;
			float num = p0.x + (l1.z - l2.z);
			float num2 = p0.z - (l1.x - l2.x);
			float num3 = l2.x - l1.x;
			float num4 = l2.z - l1.z;
			float num5 = num - p0.x;
			float num6 = (num2 - p0.z) * num3 - num5 * num4;
			if (num6 == 0f)
			{
				p = l1;
				return result;
			}
			float num7 = ((num - p0.x) * (l1.z - p0.z) - (num2 - p0.z) * (l1.x - p0.x)) / num6;
			if (num7 < 0f)
			{
				p = l1;
			}
			else if (num7 > 1f)
			{
				p = l2;
			}
			else
			{
				result = true;
				p.x = l1.x + (l2.x - l1.x) * num7;
				p.z = l1.z + (l2.z - l1.z) * num7;
			}
			return result;
		}

		private float dist3(float x1, float y1, float x2, float y2, float x, float y)
		{
			float num = x - x1;
			float num2 = y - y1;
			float num3 = x2 - x1;
			float num4 = y2 - y1;
			float num5 = num * num3 + num2 * num4;
			float num6 = num3 * num3 + num4 * num4;
			float num7 = -1f;
			if (num6 != 0f)
			{
				num7 = num5 / num6;
			}
			float num8;
			float num9;
			if (num7 < 0f)
			{
				num8 = x1;
				num9 = y1;
			}
			else if (num7 > 1f)
			{
				num8 = x2;
				num9 = y2;
			}
			else
			{
				num8 = x1 + num7 * num3;
				num9 = y1 + num7 * num4;
			}
			float num10 = x - num8;
			float num11 = y - num9;
			return num10 * num10 + num11 * num11;
		}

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

		public void ProcessRaceEvent(string eventName, string data)
		{
			if (eventName == "NewLap" && this.driver != null && data == this.driver.Name && !this.driver.isPlayer)
			{
				this.PitWork(true);
			}
		}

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
				foreach (Tire current in this.car.tires)
				{
					if (current.Modifier < 0.7f)
					{
						current.Modifier = 0.7f;
					}
					current.Refill(-1f);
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
					foreach (Brake current2 in this.car.brakes)
					{
						if (current2.Modifier < 0.8f)
						{
							current2.Modifier = 0.9f;
						}
					}
				}
			}
		}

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
					foreach (VComp current in this.car.parts)
					{
						if (current.Modifier < 0.7f)
						{
							current.Modifier = ((current.subsystem == SubSystem.Electric || current.subsystem == SubSystem.Hull || current.subsystem == SubSystem.Cooling) ? 0.88f : 0.8f);
						}
						if (current.Id == VComponent.Motor)
						{
							((Motor)current).temperature = 85f;
						}
						else if (current.Id == VComponent.Water)
						{
							Water water = (Water)current;
							water.Amount = water.maxAmount;
							water.temperature = 85f;
						}
						else if (current.Id == VComponent.Oil)
						{
							Oil oil = (Oil)current;
							oil.Amount = oil.MaxAmount;
							oil.temperature = 85f;
						}
						else if (current.Id == VComponent.Radiator)
						{
							((Radiator)current).temperature = 85f;
						}
					}
				}
			}
		}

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
		private int lastTargetIndex = -1;
		private float laneWidth = 3f;
		private float freeLaneWidth = 3f;
		private float carLength = 6.5f;
		private float carWidth = 3.5f;
		private float minRequiredSpeed = 40f;
		private float minSpeedDifference = 10f;
		private int resetStuckCount = 300;
		private List<AIWaypoint> waypointList = new List<AIWaypoint>();
		private List<Vector3> targetPointList = new List<Vector3>();
		private bool steer = true;
		private float opponentOnSideDist = float.MaxValue;
		private float opponentOnSideDistSign = float.MaxValue;
		private float opponentOnSideFWDist = float.MaxValue;
		private AIMode mode;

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
