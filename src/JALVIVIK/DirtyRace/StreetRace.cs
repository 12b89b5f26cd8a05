/*
 * A one-against-one street race with a single NPC opponent, where the player picks one of three
 * bet amounts in a dialog. OnEnable picks the opponent and hides the course. StartDialog offers
 * the bets, and SetMode records the chosen amount. InitRace sets up the two drivers, RaceReady
 * shows the course and starts the countdown, and StartRace turns the start line back on. NewLap
 * times each lap and decides the winner. Update closes the race once the deadline set by NewLap
 * passes. endTimer is the shared deadline: -1 means none is pending, and SetVisibility, NewLap and
 * FinishRace all reset it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;
using System.Globalization;
using System.Linq;

namespace JALVIVIK.DirtyRace
{
    public class StreetRace : Race
    {
        /// <summary>
        /// Extra scene objects that are shown and hidden together with the course.
        /// </summary>
        public List<GameObject> objects = new List<GameObject>();

		/// <summary>
		/// Driver names tried first, in random order, on half of the opponent picks.
		/// </summary>
		public string[] bossList; 
		/// <summary>
		/// The three bet amounts offered in the dialog. SetMode maps them to the high, medium and
		/// low answers.
		/// </summary>
		public float money1st;
		public float money2nd;
		public float money3rd;

        /// <summary>
        /// Holds the Time.time at which Update forces the race to finish, or -1 when no deadline is
        /// set.
        /// </summary>
        float endTimer = -1f;

        protected Driver npc;

        /// <summary>
        /// Holds back Update's deadline check until InitRace has fully set up the race.
        /// </summary>
        bool raceInited;

        /// <summary>
        /// With no suitable opponent the method returns before hiding the course. InitRace later
        /// sees the null npc and cancels the race with a dialog.
        /// </summary>
        override protected void OnEnable()
        {
            base.OnEnable();          
            mode = Mode.STREETRACE;
            player.result.mode = mode;
            bet = 0;         
            npc = GetOpponent();
            if (npc == null)
            {                
                return;
            }

            SetVisibility(false);          
            raceInited = false;

            if (npc != null)
			{
				string[] driverNames = new string[] { npc.Id };
                InitParkingMode(driverNames);

                if (player.IsFriend(npc.Id))
                {
                    // The race object's name, without the clone suffix and lowercased, selects the
                    // dialog key. For example, "StreetRace_A(Clone)" gives
                    // "dialog.streetrace_a.text". The friend event is sent only when that key
                    // exists, with a random delay between 2 and 15 seconds.
                    string raceItem = name.Replace("(Clone)", "").ToLower(CultureInfo.InvariantCulture);
                    string textKey = string.Format("dialog.{0}.text", raceItem);
                    if(I18n.Instance.ContainsKey(textKey))
                    {
                        float delay = UnityEngine.Random.Range(2f, 15f);
                        GM.Instance.Event(GameEventType.UI, "StreetRaceFriend", npc.Id + "," + raceItem, delay);
                    }                   
                }
            }
		}  

        /// <summary>
        /// Once the deadline passes while stopTime is still 0, the player is marked finished and
        /// the race ends without a delay.
        /// </summary>
        public override void Update()
        {
            base.Update();           
            if (raceInited)
            {
                if (endTimer != -1f)
                {
                    if(stopTime == 0 && endTimer < Time.time)
                    {
                        player.result.finished = true;
                        FinishRace(0f);
                    }
                }              
            }
        }

        /// <summary>
        /// Drivers tied to the current mission or to the active tow place are avoided. Bosses are
        /// tried first, and then up to 50 random drivers of the race's skill level. The method
        /// returns null when no opponent's car passes ValidateCar.
        /// </summary>
        protected Driver GetOpponent()
        {
            List<string> avoidDriverList = new List<string>();
            if (MissionControl.Instance.Mission != null)
                avoidDriverList.Add(MissionControl.Instance.Mission.client);

            TowPlace towPlace = TowPlaceManager.Instance.GetActiveTowPlace();
            if (towPlace != null && towPlace.customer != null)
                avoidDriverList.Add(towPlace.customer.Name);

            Driver opponent = null;
            // With integer arguments, Random.Range(0, 2) returns 0 or 1, so bosses are tried on
            // about half of the calls.
            if (bossList.Length > 0 && UnityEngine.Random.Range(0, 2) == 0)
            {
                List<string> tmp = new List<string>(bossList);
                if (avoidDriverList.Count > 0)
                {
                    foreach (string avoidDriver in avoidDriverList)
                        tmp.Remove(avoidDriver);
                }
                GM.Randomize(tmp);
                foreach (string str in tmp)
                {                 
                    if (TowPlaceManager.Instance.GetActiveTowPlace() != null && TowPlaceManager.Instance.NpcName == str)
                        continue;

                    opponent = GM.Instance.GetDriver(carTypes[0], str, true, 0);
                    // A boss that is also a track boss qualifies only once the profile lists
                    // "drivers.<name>.name" among its beaten racers. Any other boss only needs a
                    // driver and a valid car.
                    if (opponent != null && (!GM.Instance.trackBosses.Contains(str) || (GM.Instance.trackBosses.Contains(str) && Profile.Instance.beatenUpRacers.Contains(string.Format("drivers.{0}.name", str)))))
                    {
                        if (ValidateCar(opponent))
                            return opponent;
                    }
                }
            }

            opponent = null;           
            int attempts = 0;
            // The counter rises in the loop condition, so skipped candidates also use up one of
            // the 50 attempts.
            while (opponent == null && attempts++ < 50)
            {
                string[] random = GM.Instance.GetDriverNames(1, driverSkill);                
                if (TowPlaceManager.Instance.GetActiveTowPlace() && TowPlaceManager.Instance.Customer == random[0])
                    continue;

                if (avoidDriverList.Count > 0 && avoidDriverList.Contains(random[0]))
                    continue;

                opponent = GM.Instance.GetDriver(carTypes[0], random[0], false, 0);
                if (ValidateCar(opponent))
                {
                    // A REVHEAD driver is returned only when the beatenUpRacers check passes. A
                    // driver of any other skill is returned as soon as their car validates.
                    if (opponent.Skill != Driver.Skills.REVHEAD || Profile.Instance.beatenUpRacers.Contains(string.Format("drivers.{0}.name", random)))
                        return opponent;
                }

                opponent = null;
            }
            return opponent;
         
        }

        /// <summary>
        /// Besides showing or hiding the course, this resets endTimer, so any call cancels a
        /// pending deadline.
        /// </summary>
        void SetVisibility(bool flag)
        {
            if (waypoints != null)
                waypoints.SetActive(flag);

			if (minimap != null)
                minimap.gameObject.SetActive(flag);

			if (waypoints != null)
                waypoints.SetActive(flag);

			if (centerLine != null)
                centerLine.SetActive(flag);

            if (objects != null)
            {
                foreach (GameObject obj in objects)
                {
                    obj.SetActive(flag);
                }
            }

			EnableCheckpoints(flag);
            endTimer = -1; 
        }

        /// <summary>
        /// Only the checkpoint GameObjects are toggled. The start line's collider is handled
        /// separately by StartLineSetActive.
        /// </summary>
        void EnableCheckpoints(bool flag)
        {
            if (checkpoints != null)
            {
                foreach (Checkpoint checkpoint in checkpoints)
                {
                    checkpoint.gameObject.SetActive(flag);
                }
            }
        }

        /// <summary>
        /// Runs only with an opponent; a null npc shows the unsuitable-car dialog and sends a race
        /// Cancel instead. Every leftover driver other than the player and the npc is removed from
        /// the game before the driver list is emptied.
        /// </summary>
        override protected void InitRace()
        {
            if (npc == null)
            {
                GM.Instance.Dialog("charlie", "car_is_not_suitable");
                GM.Instance.Event(GameEventType.RACE, "Cancel", "");
                return;
            }

            if (drivers != null)
            {
                foreach (Driver driver in drivers)
                {
                    if (driver != player && driver != npc)
                        GM.Instance.RemoveDriver(driver);
                }

                drivers.Clear();
            }
                
            if (raceHUD == null)
            {
                raceHUD = GM.Instance.AddHud("StreetRaceInfo");
            }

            // The player's first target is the start line, and the checkpoint count starts from
            // zero.
            player.nextCheckpoint = GetStartLine();
            player.checkpointCount = 0;
            player.SetWaypoints(waypoints);
            player.Midline = Midline.ToArray();
            player.trackType = trackType;
            player.result.mode = Mode.STREETRACE;

            // The npc is set up in slot 1 and the player in slot 2.
            InitDriver(1, npc);
            InitDriver(2, player);

            player.result.otherCar = npc.DefaultCar;
            player.result.otherDriver = npc.Id;           

            // disable trigger
            TriggerOnSpot[] triggers = GetComponentsInChildren<TriggerOnSpot>();
            if (triggers != null)
            {
                foreach (TriggerOnSpot trigger in triggers)
                {
                    trigger.gameObject.SetActive(false);
                }
            }

            // This is set only after the HUD and the drivers are ready, which is what lets Update
            // start checking the deadline.
            raceInited = true;
            raceHUD.SetActive(true);
        }

        /// <summary>
        /// The start line's collider stays off during the countdown. StartRace turns it back on.
        /// </summary>
        override protected void RaceReady()
        {
            SetVisibility(true);

			if (minimap != null)
                minimap.gameObject.SetActive(true);

            StartLineSetActive(false);
            StartCountDown();     

            foreach(Driver driver in drivers)
                GM.Instance.Event(GameEventType.CAR, "GetInCar", driver.Name + ",,");
        }

        override protected void StartRace()
        {
            base.StartRace();
            SetVisibility(true);
            StartLineSetActive(true);
        }

        /// <summary>
        /// The HUD's result goes back to -1, and the opponent's details are set again on the
        /// player's result. The checkpoints and the start line stay off until the next RaceReady
        /// and StartRace.
        /// </summary>
        override protected void RestartRace()
        {
            base.RestartRace();
            if (raceHUD != null)
            {
                StreetRaceInfoHUD hud = raceHUD.GetComponent<StreetRaceInfoHUD>();
                if (hud)
                    hud.result = -1f;
            }

            player.result.otherCar = npc.DefaultCar;
            player.result.otherDriver = npc.Id;

            EnableCheckpoints(false);                   
            StartLineSetActive(false);
        }

        /// <summary>
        /// Only the opponent is removed. The player driver stays in the game.
        /// </summary>
        override protected void RaceCleanup()
        {
            GM.Instance.RemoveDriver(npc);
        }

        /// <summary>
        /// The first call for a driver only starts its lap clock. Each later call records one lap,
        /// and when a driver reaches numberOfLaps the winner is settled.
        /// </summary>
        protected override void NewLap(Driver driver)
        {
            if (driver.laptimeStart == 0f)
            {
                driver.laptimeStart = GM.Instance.Time;
            }
            else
            {
                // The first counted lap is measured from the race's startTime and later laps from
                // driver.Laptime. For example, startTime 10 and a time of 75 give a first lap of
                // 65.
                float lap = (driver.result.laps.Count == 0) ? GM.Instance.Time - startTime : driver.Laptime;
                driver.result.mode = Mode.STREETRACE;
                driver.result.time += lap;
                driver.result.AddLap(lap);

                if (driver.result.laps.Count == numberOfLaps)
                {                    
                    driver.AI = AIMode.Finish;
                    driver.result.finished = true;

                    if (driver == player)
                    {
                        StreetRaceInfoHUD hud = raceHUD.GetComponent<StreetRaceInfoHUD>();
                        if (hud)
                            hud.result = lap;
                    }

                    // If the player finishes first, the player takes position 1 and is paid twice
                    // the bet, so a bet of 500 pays 1000. If the npc had already finished, the
                    // positions it set stand, and no money is set here.
                    if (driver == player)
                    {
                        if (!npc.result.finished)
                        {
                            player.result.position = 1;
                            npc.result.position = 2;
                            player.result.money = 2 * bet;
                        }

                        // The deadline is cleared, and the race stops after a 1-second delay.
                        endTimer = -1f;
                        FinishRace(1f);
                    }
                    else if (driver == npc && !player.result.finished)
                    {
                        npc.result.position = 1;
                        player.result.position = 2;
                        GM.Instance.Message("message.race.ends_in_10sec");
                        endTimer = Time.time + 10f;
                    }
                }
            }

            // The lap clock restarts on every call, so the next lap is timed from this crossing.
            driver.laptimeStart = GM.Instance.Time;
        }

        /// <summary>
        /// Nothing is shown while the player's car is towing. The three answer events written under
        /// "dialog.&lt;TrackID&gt;.streetrace_bet" carry the names that SetMode accepts, and their
        /// texts show the three bet amounts as currency.
        /// </summary>
        override protected void StartDialog()
        {
			//bypass dialog while towing
			if (GM.Instance.Player != null && GM.Instance.Player.car != null && GM.Instance.Player.car.towing)
				return;
			
            if (npc != null && GM.Instance.gameController != null)
            {
                CameraManager.Instance.Init("Race", CameraManager.CMMode.Drive, GM.Instance.Player.car, null);
                CameraManager.Instance.SetCamera(Profile.driveCamera);

                GM.Instance.Player.AI = AIMode.Stop;
                string baseKey = "dialog." + RaceManager.Instance.TrackID + ".streetrace_bet";
                I18n.Instance.Set(baseKey + ".action_event1", "accept_bet_high");
                I18n.Instance.Set(baseKey + ".action_event2", "accept_bet_med");
                I18n.Instance.Set(baseKey + ".action_event3", "accept_bet_low");

                I18n.Instance.Set(baseKey + ".action_text1", I18n.Currency(money1st, false));
				I18n.Instance.Set(baseKey + ".action_text2", I18n.Currency(money2nd, false));
				I18n.Instance.Set(baseKey + ".action_text3", I18n.Currency(money3rd, false));
					
		        GM.Instance.Dialog(npc.Name, RaceManager.Instance.TrackID + ".streetrace_bet");
            }
        }

        /// <summary>
        /// Returns false for any answer that is not one of the three bet events, and leaves the bet
        /// unchanged in that case.
        /// </summary>
        override protected bool SetMode(string mode)
        {
            switch (mode)
            {
                case "accept_bet_high":
                {
                    bet = money1st;                    
                    break;
                }

                case "accept_bet_med":
                    {
                        bet = money2nd;
                        break;
                    }

                case "accept_bet_low":
                    {
                        bet = money3rd;                       
                        break;
                    }

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The first checkpoint is treated as the start line. Only its BoxCollider is switched, and
        /// an empty checkpoint list changes nothing.
        /// </summary>
        void StartLineSetActive(bool value)
        {
            if (checkpoints.Count > 0)
            {
                BoxCollider box = checkpoints[0].GetComponent<BoxCollider>();
                if (box != null)
                    box.enabled = value;
            }          
        }

        /// <summary>
        /// The player is handed to finish mode, the race Stop event is sent after the given delay,
        /// the result is applied, and any deadline is cleared.
        /// </summary>
        void FinishRace(float delay)
        {
            player.AI = AIMode.Finish;
            GM.Instance.Event(GameEventType.RACE, "Stop", null, delay);
            GM.Instance.Message("message.race_finished");
            player.ApplyLastResult(false);
            endTimer = -1f;
        }
    }
}
