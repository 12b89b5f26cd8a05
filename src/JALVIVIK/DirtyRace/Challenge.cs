/*
 * Runs a one-on-one race between the player and a single opponent, staked either on cash or on the
 * loser's car. OnEnable picks the opponent from the current race mission or from RaceManager, and
 * cancels the race if none is found. StartDialog then sets the stakes: it either offers the car or
 * reads three bet levels from localized strings and wires them to dialog actions, which SetMode
 * turns into the bet. NewLap records lap times, ranks whoever finishes first as 1 and the other as
 * 2, and pays out or announces the stake.
 */
using UnityEngine;
using System;
using System.Globalization;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Challenge : Race
	{
		public enum ChallengeMode
		{
			CASH,
			CAR
		}
		
		protected ChallengeMode challengeMode = ChallengeMode.CASH;
		public string[] bossList; // list of all the boss racer
		
		protected Driver npc;
		protected CarLogic playerCar;
		float money1st;
		float money2nd;
		float money3rd;
		
		
		public ChallengeMode ActiveChallengeMode
		{
			get { return challengeMode; }
			set { challengeMode = value; }
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			mode = Mode.CHALLENGE;
			// The object name without Unity's "(Clone)" suffix serves as the event name for the
			// player's result.
			string eventName= gameObject.name.Replace("(Clone)", "");
			player.result.Reset(eventName, mode);
			player.result.mode = mode;
			player.result.position = 0;
			player.result.driver = player.Name;
			player.result.trackID = RaceManager.Instance.TrackID;
			
			if (IsRaceMission())
			{
				// custom race challenge by mission
				RaceMission mission = (RaceMission)MissionControl.Instance.Mission;
				npc = mission.opponents[0];
				// A mission race allows only the car type the mission names for this event.
				carTypes = new Driver.CarType[]{mission.carTypeForEvent};
				if (mission.kind == RaceMission.Kind.TeamChallenge)
				{
					ActiveChallengeMode = ChallengeMode.CAR;
				}
				else
				{
					ActiveChallengeMode = ChallengeMode.CASH;
					// A cash mission sets bet to -1; NewLap skips the bet payout for mission
					// races.
					bet = -1f;
				}
			}
			else
			{
				// Outside missions, the first opponent RaceManager returns for this race is used.
				npc = RaceManager.Instance.GetOpponent(this, null)[0];
			}
			
			if (npc == null)
			{
				GM.Instance.Message("message.car_is_not_suitable");
				GM.Instance.Event(GameEventType.RACE, "Cancel");
				return;
			}
			if (npc.car == null)
			{
				npc.SetActiveCar();
			}

			if (npc != null)
			{
				bossList = new string[]{npc.Id};
				// The opponent becomes the only entry in bossList before parking mode is set up
				// with it.
				InitParkingMode(bossList);
			}
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			if (npc != null)
			{
				// The opponent is removed from GM when the challenge is disabled, so it does not
				// remain in the world.
				GM.Instance.RemoveDriver(npc);
			}
		}
		
		protected override void InitRace()
		{
			if (drivers != null)
			{
				// Every other driver is removed from GM, matched by reference for the player and
				// by name for the opponent; the list is then cleared and rebuilt below.
				foreach (Driver driver in drivers)
				{
					if (driver != player && driver.Name != npc.Name)
					{
						GM.Instance.RemoveDriver(driver);
					}
				}
				drivers.Clear();
			}
			if (raceHUD == null)
			{
				raceHUD = GM.Instance.AddHud("RaceInfo");
			}
			
			playerCar = player.car;
			
			// Init player
			player.nextCheckpoint = GetStartLine();
			player.checkpointCount = 0;
			player.SetWaypoints(waypoints);
			player.Midline = Midline.ToArray();
			player.trackType = trackType;
			
			mode = Mode.CHALLENGE;
			InitDriver(1, npc); // Opponent is second driver in list
			InitDriver(2, player);
			player.result.otherCar = npc.DefaultCar;
			player.result.otherDriver = npc.Id;
			raceHUD.SetActive(true);
		}
		
		protected override void StartRace()
		{
			if (npc != null)
			{
				player.result.otherCar = npc.DefaultCar;
			}
			base.StartRace();
		}
		
		protected override void RestartRace()
		{
			base.RestartRace();
			player.result.otherCar = npc.DefaultCar;
			player.result.otherDriver = npc.Id;
		}
		
		protected override void NewLap(Driver driver)
		{
			if (driver.laptimeStart == 0)
			{
				driver.laptimeStart = GM.Instance.Time;
				return;
			}
			// The first counted lap is measured from the race start time, and later laps use the
			// driver's own lap timer.
			float laptime = (driver.result.laps.Count == 0) ? GM.Instance.Time - startTime : driver.Laptime;
			driver.result.mode = Mode.CHALLENGE;
			driver.result.time += laptime;
			driver.result.AddLap(laptime);
			if (driver.result.laps.Count == numberOfLaps)
			{
				driver.AI = AIMode.Finish;
				driver.result.finished = true;
				// Only the first driver to finish sets the positions; when the other driver
				// finishes later, the other driver is already in Finish mode and the positions
				// stay.
				if (driver == player && npc.AI != AIMode.Finish)
				{
					player.result.position = 1;
					npc.result.position = 2;
					if (challengeMode == ChallengeMode.CAR)
					{
						GM.Instance.MessageWithParam<string>("message.you_win_a_car_from", npc.Name);
						player.result.money = 0;
					}
					else if (!IsRaceMission())
					{
						// A cash win pays double the stake, so a bet of 500 gives 1000.
						player.result.money = bet * 2;
					}
				}
				else if (driver == npc && player.AI != AIMode.Finish)
				{
					npc.result.position = 1;
					player.result.position = 2;
					if (challengeMode == ChallengeMode.CAR)
					{
						GM.Instance.MessageWithParam<string>("message.2nd_place_losecar", npc.Name);
					}
				}
				
				
				if (driver == player)
				{
					driver.result.finished = true;
					// Only the player's finish stops the race; an opponent finishing first just
					// records the positions.
					GM.Instance.Event(GameEventType.RACE, "Stop", null, 1f);
					GM.Instance.Message("message.race_finished");
				}
			}
			driver.laptimeStart = GM.Instance.Time;
		}
		
		private bool IsLocalBoss(string  name)
		{
			foreach(string b in bossList)
			{
				if (b == name)
					return true;
			}
			
			return false;
		}
		
		protected override void StartDialog()
		{
			Debug.Log("STARTING DIALOG*********************************************");
			// Only do if you are not the winner
			if (player.AI != AIMode.Finish)
			{
				if (challengeMode == ChallengeMode.CAR)
				{
					// With the garage full, no car can be won. If there is no earlier result, or
					// it has position 0, a first-run dialog is shown. Otherwise the mode drops to
					// CASH, so the bet dialog below runs in the same call.
					if (player.CarList.Count >= player.maxNumberOfCars)
					{
						RaceResult result = player.GetRaceResult(player.result.Key);
						if (result == null || (result != null && result.position == 0))
						{
							GM.Instance.Dialog("Revhead", "no_place_to_win_car_firstrun", true);
						}
						else
						{
							GM.Instance.Dialog(player.Name, "no_place_to_win_car", true);
							challengeMode = ChallengeMode.CASH;
						}
					}
					else if (npc != null && npc.car != null)
					{
						GM.Instance.Dialog(npc.Name, "challenge_car", true);
						// A car stake clears any cash bet.
						bet = 0;
					}
				}
				
				if (challengeMode == ChallengeMode.CASH && npc != null)
				{
					// The bet amounts come from localization keys such as "events.<track>_<object
					// name>.bet_high". Parsing them with the invariant culture means the stored
					// text must use a dot decimal separator, and float.Parse throws if the text is
					// not a number.
					string prefix = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, gameObject.name);
					string value = (prefix + ".bet_high").i18n();
					money1st = float.Parse(value, CultureInfo.InvariantCulture);
					value = (prefix + ".bet_med").i18n();
					money2nd = float.Parse(value, CultureInfo.InvariantCulture);
					value = (prefix + ".bet_low").i18n();
					money3rd = float.Parse(value, CultureInfo.InvariantCulture);
					
					string dialog = "dialog." + RaceManager.Instance.TrackID + ".challenge_bet";
					// Each dialog action is bound to an event name that SetMode handles, and the
					// button texts are set to the formatted amounts.
					I18n.Instance.Set(dialog + ".action_event1", "accept_bet_high");
					I18n.Instance.Set(dialog + ".action_event2", "accept_bet_med");
					I18n.Instance.Set(dialog + ".action_event3", "accept_bet_low");
					I18n.Instance.Set(dialog + ".action_text1", I18n.Currency(money1st));
					I18n.Instance.Set(dialog + ".action_text2", I18n.Currency(money2nd));
					I18n.Instance.Set(dialog + ".action_text3", I18n.Currency(money3rd));
					
					GM.Instance.Dialog(npc.Name, RaceManager.Instance.TrackID + ".challenge_bet", true);
				}
			}
		}
		
		protected override bool SetMode(string mode)
		{
			// The three accept actions set the bet to the amounts loaded in StartDialog; any other
			// mode name returns false.
			switch(mode)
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
			}
			
			return false;
		}
		
		public ChallengeMode GetChallengeMode()
		{
			return challengeMode;
		}
		
	}
}
