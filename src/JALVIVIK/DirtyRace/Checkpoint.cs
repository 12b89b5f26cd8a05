/*
 * Trigger zone on a track that reports each car entering it as a GM race event "Checkpoint" with
 * data "carName,Event". It keeps the names of cars currently inside, so a car raises one event per
 * entry until it leaves again.
 */
using UnityEngine;
using System.Collections.Generic;
 
namespace  JALVIVIK.DirtyRace
{
	
	public class Checkpoint : MonoBehaviour
	{
		public string Event;
		public float positionOnTrack = 0;
		
		List<string> carsInside = new List<string>();
		
		void OnDisable()
		{
			// The list is cleared on disable, so a car that was inside when the checkpoint was
			// disabled can fire it again later.
			carsInside.Clear();
		}
		 
		void OnTriggerEnter(Collider other)
		{
		    // Only colliders named "body" count, so other colliders of a car do not trigger the
		    // checkpoint.
		    if (other.name == "body")
			{
				Vehicle.CarLogic car = other.GetComponentInParent<Vehicle.CarLogic>();
				if (car != null)
				{
					// Suppresses repeat events while the car stays inside the trigger.
					if (!carsInside.Contains(car.name))
					{
						carsInside.Add(car.name);
						GM.Instance.Event(GameEventType.RACE, "Checkpoint", car.name + "," + Event);
					}
				}
			}
		}
		 
		void OnTriggerExit(Collider other)
		{
			if (other.name == "body")
			{
				Vehicle.CarLogic car = other.GetComponentInParent<Vehicle.CarLogic>();
				if (car != null)
				{
					if (carsInside.Contains(car.name))
					{
						carsInside.Remove(car.name);
					}
				}
			}
		}
		
	}
}
