/*
 * Runs a single-driver time trial. SetMode records the medal tier picked in a dialog and reads its
 * stake from localized text. NewLap times each lap, gives a place when the lap beats that tier's
 * limit scaled by timeFactor, and ends the race. CheckpointTime records split times within a lap
 * and compares them with the stored splits of the best lap, sending the time and the difference as
 * UI events. checkpointTimes is filled by CheckpointTime, copied into the result when the lap just
 * finished is the best, and cleared at every lap.
 */
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
    public class TimeLap : Race
    {
		public enum TimetrialMode
        {
            NONE,
            PRACTICE,
            BRONZE,
            SILVER,
            GOLD,
            TIME_ATTACK
        }

        /// <summary>
        /// Static, so one value scales the limits of every TimeLap: timeLimit1st 60 with timeFactor
        /// 1.1 gives 66.
        /// </summary>
        public static float timeFactor = 1f;

		public float timeLimit1st;
        public float timeLimit2nd;
        public float timeLimit3rd;

        public float timeLimit1stBalanced
        {
            get { return timeLimit1st * timeFactor; }
        }

        public float timeLimit2ndBalanced
        {
            get { return timeLimit2nd * timeFactor; }
        }

        public float timeLimit3rdBalanced
        {
            get { return timeLimit3rd * timeFactor; }
        }

		public TimetrialMode trialMode;

		/// <summary>
		/// Split times of the current lap, each measured from driver.laptimeStart.
		/// </summary>
		List<float> checkpointTimes = new List<float>();

		/// <summary>
		/// The best lap time seen so far by CheckpointTime; it is reset on init and on restart.
		/// </summary>
		float lastBestLaptime;

		override protected void OnEnable()
        {
            base.OnEnable();
            mode = Mode.TIME;
            player.result.mode = mode;           
        }

		override protected void InitRace()
        {
            if (raceHUD == null)
            {
                raceHUD = GM.Instance.AddHud("TimeLapInfo");
            }

            player.nextCheckpoint = GetStartLine();
            player.Midline = Midline.ToArray();
            player.trackType = trackType;
			raceHUD.SetActive(true);
            player.result.money = 0;
            // In practice updateResults is false, so a new lap record gives no race points.
            this.updateResults = (trialMode != TimetrialMode.PRACTICE);

            InitDriver(1, player);

			checkpointTimes.Clear();
			lastBestLaptime = 0f;
			
			GM.Instance.Message("message.try_to_beat_the_timelimit");
		}

		override protected void RestartRace()
        {
			base.RestartRace();

			checkpointTimes.Clear();
			lastBestLaptime = 0f;
		}

		 /// <summary>
		 /// Before the first lap it marks the race running and restarts startTime, so timing begins
		 /// at the start-line crossing.
		 /// </summary>
		 protected override void NewLap(Driver driver)
        {
            if (driver.result.laps.Count == 0)
            {               
				running = true;
				startTime = GM.Instance.Time;
            }

            if (driver.laptimeStart == 0f)
            {
                driver.laptimeStart = GM.Instance.Time;
            }
            else
            {
                float lap = driver.Laptime;
                driver.result.time += lap;
                driver.result.AddLap(lap);

                // A tier sets only its own place, and only when the lap beats that tier's scaled
                // limit. A slower lap leaves the place as it was. Gold with a 60-second limit and
                // a 59.5-second lap gives place 1.
                switch (trialMode)
                {
                    case TimetrialMode.GOLD:
                        {
                            if (lap < timeLimit1stBalanced)
                                driver.result.position = 1;
                            break;
                        }

                    case TimetrialMode.SILVER:
                        {
                            if (lap < timeLimit2ndBalanced)
                                driver.result.position = 2;
                            break;
                        }

                    case TimetrialMode.BRONZE:
                        {
                            if (lap < timeLimit3rdBalanced)
                                driver.result.position = 3;
                            break;
                        }

                    // Practice never pays or places, and it restarts startTime on every lap.
                    case TimetrialMode.PRACTICE:
                        {
                            driver.result.money = 0;
                            driver.result.position = 0;
                            startTime = GM.Instance.Time;
                            break;
                        }
                    case TimetrialMode.TIME_ATTACK:
                        {
                            driver.result.position = 1;
                            break;
                        }
                }

                // A new record gives a message, and a point outside practice, only if the lap also
                // beats the gold limit split over the laps: 120 over 2 laps means under 60.
                bool changeRacePoints = driver.IsNewRecord();
                if (changeRacePoints && lap < (timeLimit1stBalanced / numberOfLaps))
                {
                    GM.Instance.Message("message.newlaprecord");
                    if (updateResults)
                        driver.RacePoints += 1;
                }

                // STAGE tracks end at the first timed lap. Other tracks end when the lap count
                // reaches numberOfLaps, except in practice, which SetMode sets to 0 laps and never
                // ends here.
                bool raceComplete = trackType == TrackType.STAGE || ((trialMode != TimetrialMode.PRACTICE) && driver.result.laps.Count == numberOfLaps);
                if (raceComplete)
                {
                    // Places outside 1–3 count as no place and pay nothing. Otherwise 2 × bet is
                    // added unless the race is a mission.
                    if (driver.result.position > 3 || driver.result.position == 0)
                    { 
                        driver.result.position = 0;
                    }
                    else if (!IsRaceMission())
                        driver.result.money += 2 * bet;
                
                    driver.result.finished = true;
                    driver.AI = AIMode.Finish;
                    GM.Instance.Event(GameEventType.RACE, "Stop", null, 1);
                    GM.Instance.Message("message.race_finished");
                }
            }

            // Finds the player's fastest lap. The strict comparison keeps the earliest of equal
            // laps. If the lap just added is the best, its splits become the reference for the
            // next lap. With no laps the index 0 never equals -1, so nothing is copied.
            int bestLapIndex = 0;
            for (int i = 0; i < player.result.laps.Count; i++)
            {
                if (player.result.laps[bestLapIndex] > player.result.laps[i])
                {
                    bestLapIndex = i;
                }
            }

            if (bestLapIndex == player.result.laps.Count - 1)
            {
                driver.result.checkpoints.Clear();
                driver.result.checkpoints.AddRange(checkpointTimes);
            }     
       
            driver.laptimeStart = GM.Instance.Time;
            checkpointTimes.Clear();
        }

		 /// <summary>
		 /// The first split of a lap is used to show the previous lap rather than the split. With
		 /// no lap done it shows nothing. After one lap it shows that lap and stores it as the
		 /// best. After more laps it shows the last lap and its difference: when BestLap equals
		 /// lapCount - 1 the difference is against the stored earlier best (62 then 60 gives -2),
		 /// otherwise against BestLaptime. Later splits are compared with the stored split at the
		 /// same index, when there is one.
		 /// </summary>
		 override protected void CheckpointTime(Driver driver)
        {
            checkpointTimes.Add(GM.Instance.Time - driver.laptimeStart);
            string timeDiffString = "";
            float checkTime = float.MaxValue;

            if (checkpointTimes.Count == 1)
            {
				float lapCount = driver.result.laps.Count;
                if (lapCount == 0f)
                {
                    lastBestLaptime = 0;
                    return;
                }
                if (lapCount == 1f)
                {
                    checkTime = driver.result.LastLaptime;
                    lastBestLaptime = checkTime;
                }
                else if (lapCount > 1f)
                {
                    checkTime = driver.result.LastLaptime;
                    float lapTimeDiff;
                    if (driver.result.BestLap == lapCount - 1f)
                    {
                        lapTimeDiff = checkTime - lastBestLaptime;
                    }
                    else
                    {
                        lapTimeDiff = checkTime - driver.result.BestLaptime;
                    }

                    if(lastBestLaptime > checkTime)
                    {
                        lastBestLaptime = checkTime;                       
                    }

                    timeDiffString = TimeDiff2String(lapTimeDiff);
                }
            }
            else
            {
                int checkpointIndex = checkpointTimes.Count - 1;
                checkTime = checkpointTimes[checkpointTimes.Count - 1];
                if (driver.result.checkpoints.Count > checkpointIndex)
                {
                    float checkpointDiff = checkTime - driver.result.checkpoints[checkpointIndex];
                    timeDiffString = TimeDiff2String(checkpointDiff);
                }
            }

            // float.MaxValue marks that there is no time to show.
            if (checkTime != float.MaxValue)
                GM.Instance.Event(GameEventType.UI, "checkpoint_time", stringBuilder.GetTimeString(checkTime, true));

            if (!string.IsNullOrEmpty(timeDiffString))
            {
                GM.Instance.Event(GameEventType.UI, "checkpoint_time_diff", timeDiffString);
            }
        }

		/// <summary>
		/// Opens the tier choice only when no tier is set yet; a preset trialMode skips the dialog.
		/// </summary>
		override protected void StartDialog()
        {
            if (trialMode == TimetrialMode.NONE)
            {           
                GM.Instance.Player.AI = AIMode.Stop;
                GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".timetrial_select");
            }
        }

		/// <summary>
		/// Stakes are read from localized text under "events.&lt;track&gt;_&lt;object name&gt;" and
		/// parsed with the invariant culture, so "250" gives 250. Practice sets 0 laps and no
		/// stake, and unknown answers return false without changing the mode.
		/// </summary>
		override protected bool SetMode(string mode)
        {
            string baseKey = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, gameObject.name);
            string betString;

            switch (mode)
            {
                case "gold":
                {
                    trialMode = TimetrialMode.GOLD;
                    betString = (baseKey + ".bet_high").i18n();
                    bet = float.Parse(betString, CultureInfo.InvariantCulture);
			        GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".timetrial_accept", bet);                  
                    break;
                }

                case "silver":
                {
                    trialMode = TimetrialMode.SILVER;
                    betString = (baseKey + ".bet_med").i18n();
                    bet = float.Parse(betString, CultureInfo.InvariantCulture);
			        GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".timetrial_accept", bet);                  
                    break;
                }

                case "bronze":
                {
                    trialMode = TimetrialMode.BRONZE;
                    betString = (baseKey + ".bet_low").i18n();
                    bet = float.Parse(betString, CultureInfo.InvariantCulture); 
			        GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".timetrial_accept", bet);                    
                    break;
                }

                case "practice":
                {
                    trialMode = TimetrialMode.PRACTICE;
                    numberOfLaps = 0;
                    bet = 0;
                    break;
                }

                default:
                    return false;
            }

            return true;
        }
    }
}
