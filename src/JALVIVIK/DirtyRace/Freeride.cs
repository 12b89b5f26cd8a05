/*
 * Untimed free driving on a track, with optional checkpoint splits. InitRace puts the player's car
 * at startPos and registers the player for a TIME result. Checkpoint events advance the player
 * through the checkpoints in order. Reaching the last one reports a lap and resets to the first,
 * and the first lap completion sends the race "Start" event.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Freeride : Race
	{
		public GameObject startPos;
		public float timeLimit;

        private CarLogic playerCar;

        private void Start()
        {

        }

        protected override void OnEnable()
		{
			base.OnEnable();
            GM.Instance.Message("message.drive_and_have_fun");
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
            player = GM.Instance.Player;
            player.nextCheckpoint = GetStartLine();
            playerCar = player.car;

            // The player's car is teleported to the start position, and countdown is set to 0,
            // before the player is added as the only driver.
            playerCar.transform.position = startPos.transform.position;
            playerCar.transform.rotation = startPos.transform.rotation;
            countdown = 0;
			AddDriver(player);
			InitResult(player, name, Mode.TIME);
            player.AI = AIMode.Player;
        }
		
		protected override void Checkpoint(string eventData)
		{
			// Format of eventData is CarObjectName, Checkpoint
			string[] words = eventData.Split(',');
            // Checkpoint data is "carObjectName,checkpointEvent". Events are compared only while
            // the next index is in range and the checkpoint exists.
            if (checkpoints.Count > player.nextCheckpoint && checkpoints[player.nextCheckpoint] != null)
			{
				if (words[1] == checkpoints[player.nextCheckpoint].Event)
				{
					// Any checkpoint except the last shows the split time and advances. The last
					// one shows the lap time, counts a lap and goes back to the first checkpoint.
					if (player.nextCheckpoint != checkpoints.Count-1)
					{
						stringBuilder.Clear();
						stringBuilder.AppendTime(GM.Instance.Time - player.laptimeStart, true);
						GM.Instance.MessageWithParam<string>("message.checkpoint_time", stringBuilder.ToString());
						player.nextCheckpoint++;
					}
					else
					{
						stringBuilder.Clear();
						stringBuilder.AppendTime(GM.Instance.Time - player.laptimeStart, true);
						GM.Instance.MessageWithParam<string>("message.laptime", stringBuilder.ToString());
						NewLap(player);
						player.nextCheckpoint = GetFirstCheckpoint();
					}
				}
				else
				{
					GM.Instance.Message("message.checkpoint_missed");
				}
			}
		}
		
		protected override void NewLap(Driver driver)
		{
			// Before the race runs, the first call sends "Start" and begins timing without
			// recording a lap.
			if (!running)
			{
				GM.Instance.Event(GameEventType.RACE, "Start", "");
				driver.laptimeStart = Time.time;
				return;
			}
			float laptime = driver.Laptime;
			driver.result.time += laptime;
			driver.result.AddLap(laptime);
			driver.laptimeStart = Time.time;
		}
		
	}
}
