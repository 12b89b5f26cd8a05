/*
 * Runs a taxi ride in which a fixed driver, loaded by driverName, drives and the player rides
 * along. OnEnable loads that driver and hides the course. InitRace sets up only that driver.
 * RaceReady seats both in the driver's car, the driver at the wheel and the player as passenger,
 * and moves the camera and player controller to passenger mode. StartRace hands the car to taxi
 * AI, and NewLap counts start-line crossings in npc.result.numberOfLaps to decide when the driver
 * stops.
 */
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class TaxiRace : Race
    {  
        public List<GameObject> objects = new List<GameObject>();

        protected Driver npc;

        /// <summary>
        /// Id of the driver loaded in OnEnable with GetDriver(carTypes[0], driverName, true).
        /// </summary>
        [SerializeField]
		private string driverName;

		override protected void OnEnable()
        {
            base.OnEnable();
            mode = Mode.TAXI;
            player.result.mode = mode;

			npc = GM.Instance.GetDriver(carTypes[0], driverName, true);         
            
            SetVisibility(false);
        }

        public override void Update()
        {
            base.Update();
        }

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
        }        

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
        /// Sets up only the driver at index 1 and gives it the avatars. The player is not
        /// initialised as a racer here, and the TriggerOnSpot children are switched off.
        /// </summary>
        override protected void InitRace()
        {
            InitDriver(1, npc);
            npc.AddAvatar(avatars, false);

            // disable trigger
            TriggerOnSpot[] triggers = GetComponentsInChildren<TriggerOnSpot>();
            if (triggers != null)
            {
                foreach (TriggerOnSpot trigger in triggers)
                {
                    trigger.gameObject.SetActive(false);
                }
            }            
        }

        override protected void RaceReady()
        {
            SetVisibility(true);           
            StartLineSetActive(false);
            
			npc.VisibleAvatar = true;
			player.VisibleAvatar = true;
			
            // The GetInCar payload is "name,car,seat", and both entries use the driver's car, so
            // the player boards the same car as a passenger.
            GM.Instance.Event(GameEventType.CAR, "GetInCar", string.Format("{0},{1},{2}", npc.Name, npc.car.name, Driver.SitPosition.Driver));
            GM.Instance.Event(GameEventType.CAR, "GetInCar", string.Format("{0},{1},{2}", player.Name, npc.car.name, Driver.SitPosition.Passenger));
			npc.AI = AIMode.Ready;           
			player.AI = AIMode.None;
			CameraManager.Instance.Car = npc.car;
			// The driver gets Ready AI and the player None; the camera follows the driver's car
			// and the player controller enters PASSENGER state.
			GM.Instance.gameController.player.SetState(PlayerController.State.PASSENGER);
			GM.Instance.Player.taxi.DashCanvas = false;
        }

        override protected void StartRace()
        {
            // Taxi AI starts only after the countdown; until then the driver waits in Ready.
            npc.AI = AIMode.Taxi;
			SetVisibility(true);
            StartLineSetActive(true);
        }

		override protected void RaceCleanup()
        {
			GM.Instance.RemoveDriver(npc);
		}

        void StartLineSetActive(bool value)
        {
            if (checkpoints.Count > 0)
            {
                BoxCollider box = checkpoints[0].GetComponent<BoxCollider>();
                if (box != null)
                    box.enabled = value;
            }          
        }
        
        void FinishRace(float delay)
        {
            player.AI = AIMode.Finish;
            GM.Instance.Event(GameEventType.RACE, "Stop", null, delay);
            GM.Instance.Message("message.race_finished");
        }

        /// <summary>
        /// The check runs before the increment. Starting from 0, crossings take the counter to 1
        /// and 2 without effect, and the third crossing, which sees 2, sets Stop.
        /// </summary>
        protected override void NewLap(Driver driver)
        {
            if(npc.result.numberOfLaps > 1)
                npc.AI = AIMode.Stop;
            
            npc.result.numberOfLaps++;
        }
    }
}
