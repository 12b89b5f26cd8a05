/*
 * Holds lap practice on a track, with a helper type that pairs a position with a distance value.
 * InitRace adds the player alone, with a TimeLapInfo HUD and a TIME result. Checkpoint walks the
 * player through the checkpoints in order, and NewLap compares each lap with the saved result.
 * Better or near laps pay a bonus, and the race stops once a set lap count is reached.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Midpoint
	{
		public float distance = 0;
		public Vector3 position = Vector3.zero;
		
		public Midpoint(Vector3 pos, float dist)
		{
			position = pos;
			distance = dist;
		}
	}
	
	public class Practice : TimeLap
	{
        private void Start()
        {

        }

        protected override void OnEnable()
		{
			base.OnEnable();
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			if (raceHUD != null)
			{
				Destroy(raceHUD);
				raceHUD = null;
			}
		}
		
		protected override void InitRace()
		{
			// The HUD is created once and reused on later inits; OnDisable destroys it.
			if (raceHUD == null)
			{
				raceHUD = GM.Instance.AddHud("TimeLapInfo");
			}

			// Init player
			player = GM.Instance.Player;
			player.nextCheckpoint = GetStartLine();
			player.SetWaypoints(waypoints);
			player.Midline = Midline.ToArray();
			player.trackType = trackType;
			SetRacePosition(1, player);
			raceHUD.SetActive(true);
            AddDriver(player);
			InitResult(player, name, Mode.TIME);
		}
		
		protected override void Checkpoint(string eventData)
		{
			string[] words = eventData.Split(',');
			Driver driver = null;
			// Only the player's car is tracked; events from other cars return here.
			if (words[0] == player.car.name)
			{
				driver = player;
			}
			if (driver == null)
			{
				return;
			}
			if (words[1] == checkpoints[driver.nextCheckpoint].Event)
			{
				if (driver.nextCheckpoint != checkpoints.Count - 1)
				{
					// Split times are shown only while the driver is player-controlled.
					if (driver.AI == AIMode.Player)
					{
						stringBuilder.Clear();
						stringBuilder.AppendTime(GM.Instance.Time - driver.laptimeStart, true);
						GM.Instance.MessageWithParam<string>("message.checkpoint_time", stringBuilder.ToString());
					}
					driver.nextCheckpoint++;
				}
				else
				{
					NewLap(driver);
					driver.nextCheckpoint = GetFirstCheckpoint();
				}
			}
			else
			{
				GM.Instance.Message("message.checkpoint_missed");
			}			
		}

        protected override void NewLap(Driver driver)
        {
            // A zero start time means the lap timer has not started, so crossing the line only
            // starts it.
            if (driver.laptimeStart == 0) // first checkpoint
            {
                driver.laptimeStart = GM.Instance.Time;
                return;
            }
            float laptime = GM.Instance.Time - driver.laptimeStart;
            float diff = 0;
            RaceResult prevRace = driver.GetRaceResult(driver.result.Key);
            if (prevRace != null)
            {
                // A positive diff means slower than the saved time; for example a saved 62.0 and a
                // lap of 62.4 give 0.4.
                diff = (prevRace.time > 0) ? laptime - prevRace.time : 0;
            }
                        
            driver.result.mode = Mode.PRACTICE;
            // With no saved time, this lap becomes the saved result and pays 500 to the player.
            if (prevRace == null || prevRace.time == 0 )
			{
                driver.result.time = laptime;
                driver.result.numberOfLaps = 1;
                driver.result.carName = driver.car.name;
                driver.AddRaceResult(driver.result);
				if (driver == player)
				{
	                GM.Instance.Message("message.first_lap_well_done");
	                driver.result.money += 500;
				}
            }
            else if (diff <= 0)
            {
                driver.result.time = laptime;
                driver.result.numberOfLaps = driver.result.laps.Count;
                driver.AddRaceResult(driver.result);
				if (driver == player)
				{
	                driver.result.money += 200;
				}
			}
			else if (diff <= 0.5f)
			{
				if (driver == player)
				{
					driver.result.money += 100;
				}
			}
            else if (diff <= 1f)
            {
				if (driver == player)
				{
	                GM.Instance.Message("message.close");
				}
            }
            RaceResult nrace = player.GetRaceResult(player.result.Key);
            // The result time is zeroed after being stored, while the lap itself is still appended
            // to the lap list.
            driver.result.time = 0;
            driver.laptimeStart = GM.Instance.Time;
            driver.result.AddLap(laptime);
            // The 300 bonus is paid when the stored result has a position above 1 while the
            // current result has position 1.
            if (player == driver && nrace.position > 1 && player.result.position == 1)
            {
                GM.Instance.Message("message.mate_you_are_fast");
                driver.result.money += 300;
            }

            // A lap count of 0 lets practice run without end.
            if (numberOfLaps > 0 && player.result.laps.Count == numberOfLaps)
            {
                GM.Instance.Message("message.race_finished");
                GM.Instance.Event(GameEventType.RACE, "Stop", "");
            }
        }
   }
}
