using System;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
	public class RaceLap : Race
	{
		public int numberOfRacers = 5;

		private float money1st;

		private float money2nd;

		private float money3rd;

		private bool smokeyPlayerCar;

		protected override void OnEnable()
		{
			base.OnEnable();
			base.mode = Race.Mode.RACE;
			base.player.result.mode = base.mode;
			Driver[] array = new Driver[5];
			if (IsRaceMission())
			{
				RaceMission raceMission = (RaceMission)MissionControl.Instance.Mission;
				array = raceMission.opponents;
				carTypes = new Driver.CarType[1] { raceMission.carTypeForEvent };
			}
			else
			{
				array = RaceManager.Instance.GetOpponent(this);
			}
			string[] array2 = new string[array.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array2[i] = array[i].Id;
			}
			InitParkingMode(array2);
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
			int count = drivers.Count;
			int num = 1;
			foreach (Driver driver in drivers)
			{
				if (num == count)
				{
					num++;
				}
				if (!driver.isPlayer)
				{
					InitDriver(num++, driver);
				}
			}
			InitDriver(count, base.player);
		}

		protected override void NewLap(Driver driver)
		{
			if (driver.laptimeStart == 0f)
			{
				if (driver == base.player && driver.car != null && driver.car.motor != null && driver.car.motor.Power < 0.8f)
				{
					smokeyPlayerCar = true;
				}
				driver.laptimeStart = GM.Instance.Time;
				return;
			}
			float num = ((driver.result.laps.Count == 0) ? (GM.Instance.Time - startTime) : driver.Laptime);
			driver.result.time += num;
			driver.result.AddLap(num);
			driver.result.mode = Race.Mode.RACE;
			if (driver.result.laps.Count == numberOfLaps)
			{
				driver.AI = Vehicle.AIMode.Finish;
				int num2 = 1;
				foreach (Driver driver2 in drivers)
				{
					if (driver2 != driver && driver2.AI == Vehicle.AIMode.Finish)
					{
						num2++;
					}
				}
				driver.result.position = num2;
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
					float num3 = bet * (float)numberOfRacers;
					float money = 0f;
					float money2 = 0f;
					float money3 = 0f;
					if (numberOfRacers >= 5)
					{
						money = (num3 - bet) * 0.625f;
						money2 = (num3 - bet) * 0.375f;
						money3 = bet;
					}
					else if (numberOfRacers == 2)
					{
						money = num3;
					}
					if (base.player.result.position == 1)
					{
						base.player.result.money = money;
					}
					else if (base.player.result.position == 2)
					{
						base.player.result.money = money2;
					}
					else if (base.player.result.position == 3)
					{
						base.player.result.money = money3;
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
			string i18nKey = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, base.gameObject.name);
			string value = I18nExtension.i18n(i18nKey + ".bet_high");
			money1st = float.Parse(value, CultureInfo.InvariantCulture);
			value = I18nExtension.i18n(i18nKey + ".bet_med");
			money2nd = float.Parse(value, CultureInfo.InvariantCulture);
			value = I18nExtension.i18n(i18nKey + ".bet_low");
			money3rd = float.Parse(value, CultureInfo.InvariantCulture);
			string text = "dialog." + RaceManager.Instance.TrackID + ".race_bet";
			I18n.Instance.Set(text + ".action_event1", "accept_bet_high");
			I18n.Instance.Set(text + ".action_event2", "accept_bet_med");
			I18n.Instance.Set(text + ".action_event3", "accept_bet_low");
			I18n.Instance.Set(text + ".action_text1", I18n.Currency(money1st, false));
			I18n.Instance.Set(text + ".action_text2", I18n.Currency(money2nd, false));
			I18n.Instance.Set(text + ".action_text3", I18n.Currency(money3rd, false));
			GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".race_bet", true);
		}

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
