/*
 * Runs a speed trial on top of Race. Each checkpoint and each completed lap samples the car's
 * speed into the driver's topSpeed. A run ends after one pass on a stage track, and otherwise
 * after numberOfLaps laps, except that practice never ends by lap count. While no mode is chosen,
 * StartDialog stops the player and opens a selection dialog, and SetMode maps the answer to a mode
 * and a bet read from localized text. At the finish the mode decides position and money: trials
 * compare top speed with their threshold, while a duel sorts all drivers by top speed.
 */
using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Speed trial: what counts is the driver's top speed through the checkpoints (km/h, result.topSpeed).
	/// GOLD, SILVER and BRONZE bet on reaching speedLimit1st, 2nd or 3rd; PRACTICE only measures;
	/// DUEL ranks the drivers of the race by their top speed. NONE: no mode chosen yet.
	/// </summary>
	public class SpeedLap : Race
	{
		public enum SpeedMode
		{
			NONE,
			PRACTICE,
			BRONZE,
			SILVER,
			GOLD,
			DUEL
		}

		public float speedLimit1st;
		public float speedLimit2nd;
		public float speedLimit3rd;

		public SpeedMode speedTrialMode;

		/// <summary>
		/// The player's result is given the same mode, so the player's RaceResult carries SPEED.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			mode = Mode.SPEED;
			player.result.mode = mode;
		}

		protected override void InitRace()
		{
			if (raceHUD == null)
			{
				raceHUD = GM.Instance.AddHud("SpeedRaceInfo");
			}
			if (raceHUD != null)
			{
				raceHUD.SetActive(true);
			}
			// Only practice turns updateResults off; every other mode, NONE included, turns it on.
			updateResults = (speedTrialMode != SpeedMode.PRACTICE);

			// The loop iterates a snapshot array of the drivers. Non-player drivers get positions
			// 2, 3, … in list order through the pre-increment, and the player gets 1. Example: two
			// AI drivers get 2 and 3.
			int position = 1;
			foreach (Driver driver in drivers.ToArray())
			{
				if (!driver.isPlayer)
				{
					InitDriver(++position, driver);
				}
			}
			InitDriver(1, player);
			player.result.money = 0;
		}

		protected override void NewLap(Driver driver)
		{
			// A laptimeStart of 0 means the lap clock has not started. The first crossing only
			// starts the clock and records no lap.
			if (driver.laptimeStart == 0f)
			{
				driver.laptimeStart = GM.Instance.Time;
				return;
			}

			float lap = driver.Laptime;
			driver.result.time += lap;
			driver.result.AddLap(lap);
			RecordSpeed(driver);

			// Example: on a circuit with numberOfLaps 3 in GOLD mode, the run completes when the
			// third lap is added. A stage completes on its first recorded pass.
			bool raceComplete = trackType == TrackType.STAGE
				|| (speedTrialMode != SpeedMode.PRACTICE && driver.result.laps.Count >= numberOfLaps);
			if (!raceComplete)
			{
				driver.laptimeStart = GM.Instance.Time;
				return;
			}

			driver.result.finished = true;
			driver.AI = AIMode.Finish;

			switch (speedTrialMode)
			{
				case SpeedMode.GOLD:
					// Positions 1, 2 and 3 mean the threshold was reached, and 0 means it was
					// missed. Example: speedLimit1st 180 with a topSpeed of 175.3 gives 0.
					driver.result.position = driver.result.topSpeed >= speedLimit1st ? 1 : 0;
					break;
				case SpeedMode.SILVER:
					driver.result.position = driver.result.topSpeed >= speedLimit2nd ? 2 : 0;
					break;
				case SpeedMode.BRONZE:
					driver.result.position = driver.result.topSpeed >= speedLimit3rd ? 3 : 0;
					break;
				case SpeedMode.DUEL:
					// Any driver finishing a duel re-ranks every driver. Money is not set on this
					// path.
					GetRaceResult();
					break;
				// Practice and NONE end with no position and no money.
				default:
					driver.result.position = 0;
					driver.result.money = 0;
					break;
			}

			if (speedTrialMode == SpeedMode.GOLD || speedTrialMode == SpeedMode.SILVER || speedTrialMode == SpeedMode.BRONZE)
			{
				// A successful trial pays twice the bet, so a bet of 500 pays 1000. A miss, or a
				// race that IsRaceMission reports, pays 0.
				driver.result.money = (driver.result.position > 0 && !IsRaceMission()) ? 2 * bet : 0;
			}

			if (driver == player)
			{
				GM.Instance.Event(GameEventType.RACE, "Stop", null, 1);
				GM.Instance.Message("message.race_finished");
			}
			driver.laptimeStart = GM.Instance.Time;
		}

		protected override void CheckpointTime(Driver driver)
		{
			base.CheckpointTime(driver);
			float speed = RecordSpeed(driver);
			if (driver == player)
			{
				// The speed is shown with no decimals in the invariant culture, so 183.6 shows as
				// "184".
				GM.Instance.Event(GameEventType.UI, "checkpoint_speed", speed.ToString("F0", CultureInfo.InvariantCulture));
			}
		}

		// The driver's speed now; raises the driver's top speed when higher.
		private float RecordSpeed(Driver driver)
		{
			// A driver without a car counts as 0, which never raises the top speed.
			float speed = driver.car != null ? driver.car.speed : 0f;
			if (speed > driver.result.topSpeed)
			{
				driver.result.topSpeed = speed;
			}
			return speed;
		}

		// In a duel the drivers are placed by top speed; in a trial the trial's own placing stands.
		public override Driver[] GetRaceResult()
		{
			// Sorting a copy leaves the order of the drivers list itself untouched, while
			// positions are written into each driver's result.
			List<Driver> result = new List<Driver>(drivers);
			if (speedTrialMode == SpeedMode.DUEL)
			{
				result.Sort(new SpeedComparer());
				for (int i = 0; i < result.Count; i++)
				{
					result[i].result.position = i + 1;
				}
			}
			return result.ToArray();
		}

		// No mode chosen yet: Charlie asks for the target speed (gold, silver, bronze), as a time trial asks for its time.
		protected override void StartDialog()
		{
			// The dialog opens only while no mode is chosen.
			if (speedTrialMode == SpeedMode.NONE)
			{
				GM.Instance.Player.AI = AIMode.Stop;
				GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".speedtrial_select");
			}
		}

		protected override bool SetMode(string mode)
		{
			// The bet texts are looked up under this track and this object's name. Each text must
			// be a number in invariant format, because float.Parse throws on anything else.
			string baseKey = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, gameObject.name);
			switch (mode)
			{
				case "gold":
					speedTrialMode = SpeedMode.GOLD;
					bet = float.Parse((baseKey + ".bet_high").i18n(), CultureInfo.InvariantCulture);
					break;
				case "silver":
					speedTrialMode = SpeedMode.SILVER;
					bet = float.Parse((baseKey + ".bet_med").i18n(), CultureInfo.InvariantCulture);
					break;
				case "bronze":
					speedTrialMode = SpeedMode.BRONZE;
					bet = float.Parse((baseKey + ".bet_low").i18n(), CultureInfo.InvariantCulture);
					break;
				case "practice":
					speedTrialMode = SpeedMode.PRACTICE;
					bet = 0;
					return true;
				case "accept_bet_high":
					speedTrialMode = SpeedMode.DUEL;
					bet = float.Parse((baseKey + ".bet_high").i18n(), CultureInfo.InvariantCulture);
					return true;
				case "accept_bet_med":
					speedTrialMode = SpeedMode.DUEL;
					bet = float.Parse((baseKey + ".bet_med").i18n(), CultureInfo.InvariantCulture);
					return true;
				case "accept_bet_low":
					speedTrialMode = SpeedMode.DUEL;
					bet = float.Parse((baseKey + ".bet_low").i18n(), CultureInfo.InvariantCulture);
					return true;
				// An unknown answer returns false and leaves both the mode and the bet unchanged.
				default:
					return false;
			}
			// Only gold, silver and bronze reach this line; practice and the duel answers return
			// earlier. The accept dialog receives the chosen bet as its parameter.
			GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".speedtrial_accept", bet);
			return true;
		}
	}
}
