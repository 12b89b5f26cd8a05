/*
 * A lap-race mode that picks opponents from the active race mission, which also fixes the only car
 * type, or from the race manager, and passes their ids to parking mode. Before the start a dialog
 * offers three localized bet amounts, and the chosen answer sets the bet through SetMode. InitRace
 * puts the player on the last grid slot. NewLap adds up lap times, ranks finishers by arrival and
 * pays the player out of a pot of bet times racers.
 */
using System;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
	public class RaceLap : Race
	{
		/// <summary>
		/// Sets the pot size; payouts are defined only for five or more racers or exactly two, and
		/// any other count pays nothing.
		/// </summary>
		public int numberOfRacers = 5;

		private float money1st;

		private float money2nd;

		private float money3rd;

		/// <summary>
		/// Set when the player first crosses the line with motor power below 0.8; counted as a
		/// smokey race once the player finishes.
		/// </summary>
		private bool smokeyPlayerCar;

		protected override void OnEnable()
		{
			base.OnEnable();
			base.mode = Race.Mode.RACE;
			base.player.result.mode = base.mode;
			Driver[] opponents = new Driver[5];
			if (IsRaceMission())
			{
				RaceMission raceMission = (RaceMission)MissionControl.Instance.Mission;
				opponents = raceMission.opponents;
				carTypes = new Driver.CarType[1] { raceMission.carTypeForEvent };
			}
			else
			{
				opponents = RaceManager.Instance.GetOpponent(this);
			}
			string[] opponentIds = new string[opponents.Length];
			for (int i = 0; i < opponents.Length; i++)
			{
				opponentIds[i] = opponents[i].Id;
			}
			InitParkingMode(opponentIds);
		}

		private Race.Skill GetDriverSkill()
		{
			return driverSkill;
		}

		protected override void InitRace()
		{
			if (raceHUD == null)
			{
				raceHUD = GM.Instance.AddHud("RaceInfo");
			}
			raceHUD.SetActive(true);
			drivers.Sort(new NpcComparer());
			// Slot count is kept for the player; if an NPC would reach it, it is skipped, so with
			// 4 drivers the NPCs take 1 to 3 and the player takes 4.
			int count = drivers.Count;
			int startPosition = 1;
			foreach (Driver driver in drivers)
			{
				if (startPosition == count)
				{
					startPosition++;
				}
				if (!driver.isPlayer)
				{
					InitDriver(startPosition++, driver);
				}
			}
			InitDriver(count, base.player);
		}

		protected override void NewLap(Driver driver)
		{
			// The first crossing only starts the lap timer and records no lap.
			if (driver.laptimeStart == 0f)
			{
				if (driver == base.player && driver.car != null && driver.car.motor != null && driver.car.motor.Power < 0.8f)
				{
					smokeyPlayerCar = true;
				}
				driver.laptimeStart = GM.Instance.Time;
				return;
			}
			// The first completed lap is measured from the race startTime, later ones from this
			// driver's own lap start.
			float lapTime = ((driver.result.laps.Count == 0) ? (GM.Instance.Time - startTime) : driver.Laptime);
			driver.result.time += lapTime;
			driver.result.AddLap(lapTime);
			driver.result.mode = Race.Mode.RACE;
			if (driver.result.laps.Count == numberOfLaps)
			{
				driver.AI = Vehicle.AIMode.Finish;
				// Position is 1 plus the number of other drivers already marked Finish, so it
				// follows arrival order.
				int finishPosition = 1;
				foreach (Driver otherDriver in drivers)
				{
					if (otherDriver != driver && otherDriver.AI == Vehicle.AIMode.Finish)
					{
						finishPosition++;
					}
				}
				driver.result.position = finishPosition;
				driver.result.finished = true;
				if (driver == base.player)
				{
					if (smokeyPlayerCar)
					{
						Profile.Instance.smokeyRaces++;
					}
					if (base.player.car != null && base.player.car.motor != null && base.player.car.body != null && base.player.car.motor.Modifier <= 0.6f && base.player.car.body.Modifier <= 0.6f)
					{
						Profile.Instance.fanaticRaces++;
					}
					base.player.result.bet = bet;
					// Example: bet 100 with 5 racers gives a pot of 500, first gets 400 × 0.625 =
					// 250, second gets 150 and third gets the bet back, 100.
					float pot = bet * (float)numberOfRacers;
					float firstPrize = 0f;
					float secondPrize = 0f;
					float thirdPrize = 0f;
					if (numberOfRacers >= 5)
					{
						firstPrize = (pot - bet) * 0.625f;
						secondPrize = (pot - bet) * 0.375f;
						thirdPrize = bet;
					}
					else if (numberOfRacers == 2)
					{
						firstPrize = pot;
					}
					// Positions beyond third leave money as it was.
					if (base.player.result.position == 1)
					{
						base.player.result.money = firstPrize;
					}
					else if (base.player.result.position == 2)
					{
						base.player.result.money = secondPrize;
					}
					else if (base.player.result.position == 3)
					{
						base.player.result.money = thirdPrize;
					}
				}
				else if (driver.result.position == 1)
				{
					GM.Instance.MessageWithParam("message.winner_is", driver.Name);
				}
				if (driver == base.player)
				{
					GM.Instance.Event(GameEventType.RACE, "Stop");
				}
			}
			driver.laptimeStart = GM.Instance.Time;
		}

		protected override void StartDialog()
		{
			GM.Instance.Player.AI = Vehicle.AIMode.Stop;
			// Bet amounts come from localized strings keyed by track id and GameObject name,
			// parsed with the invariant culture, so a non-numeric value throws.
			string i18nKey = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, base.gameObject.name);
			string value = I18nExtension.i18n(i18nKey + ".bet_high");
			money1st = float.Parse(value, CultureInfo.InvariantCulture);
			value = I18nExtension.i18n(i18nKey + ".bet_med");
			money2nd = float.Parse(value, CultureInfo.InvariantCulture);
			value = I18nExtension.i18n(i18nKey + ".bet_low");
			money3rd = float.Parse(value, CultureInfo.InvariantCulture);
			string dialogKey = "dialog." + RaceManager.Instance.TrackID + ".race_bet";
			I18n.Instance.Set(dialogKey + ".action_event1", "accept_bet_high");
			I18n.Instance.Set(dialogKey + ".action_event2", "accept_bet_med");
			I18n.Instance.Set(dialogKey + ".action_event3", "accept_bet_low");
			I18n.Instance.Set(dialogKey + ".action_text1", I18n.Currency(money1st, false));
			I18n.Instance.Set(dialogKey + ".action_text2", I18n.Currency(money2nd, false));
			I18n.Instance.Set(dialogKey + ".action_text3", I18n.Currency(money3rd, false));
			GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".race_bet", true);
		}

		/// <summary>
		/// Returns true only for the three bet events the dialog buttons were given above.
		/// </summary>
		protected override bool SetMode(string mode)
		{
			switch (mode)
			{
			case "accept_bet_high":
				bet = money1st;
				return true;
			case "accept_bet_med":
				bet = money2nd;
				return true;
			case "accept_bet_low":
				bet = money3rd;
				return true;
			default:
				return false;
			}
		}
	}
}
