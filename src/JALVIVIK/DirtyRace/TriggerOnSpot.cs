/*
 * Trigger volume that raises a GM event (eventType, command, data) when a collider named
 * collideWith enters, stays in or leaves it, depending on mode. It sends once, then stays silent
 * until re-armed by an exit or, with requiredCar, by an entry. Cars are filtered by AI mode,
 * player ownership and speed, and the player's avatar by idleness.
 */
using UnityEngine;
using UnityEngine.Serialization;
using JALVIVIK.Avatar;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class TriggerOnSpot : MonoBehaviour
	{
		public enum Mode
		{
			OnEnter,
			OnStay,
			OnExit
		}

		public Mode mode;
		public GameController.Mode avoidPrevState = GameController.Mode.NONE;
		public GameEventType eventType = GameEventType.UI;
		public string command;
		public string data;
		public string collideWith = "body";
		public bool requiredCar;
		public bool triggerByPlayerCar = true;
		public bool stopFinishedCars = false;
		public bool triggerByTowedCar = false;
		[FormerlySerializedAs("requiredCarStop")]
        public bool requiredStop;
		public bool force = false;
		public bool debugOn = false;


		/// <summary>
		/// sent blocks repeated events; firstEntry makes avoidPrevState apply only to the first
		/// entry after enable.
		/// </summary>
		private bool sent;
		private bool firstEntry = true;

		void OnEnable()
		{
			sent = false;
			firstEntry = true;
		}

		void OnTriggerEnter(Collider other)
		{
			if (mode != Mode.OnEnter)
			{
				if (requiredCar && other.name == collideWith)
				{
					sent = false;
					firstEntry = true;
				}
			}
			if (mode == Mode.OnEnter)
			{
				Trigger(other);
			}
		}

		void OnTriggerStay(Collider other)
		{
			if (mode == Mode.OnStay)
			{
				Trigger(other);
			}
		}

		void OnTriggerExit(Collider other)
		{
			if (mode == Mode.OnExit)
			{
				Trigger(other);
			}
			else if (other.name == collideWith)
			{
				// Exit re-arms the trigger and clears firstEntry, so the previous-mode check no
				// longer applies.
				sent = false;
				firstEntry = false;
			}
		}

		void Trigger(Collider other)
		{
			if (!sent && other.name == collideWith)
			{
				// Suppressed only on the first entry when avoidPrevState is set and equals the
				// controller's previous mode.
				if (((firstEntry && avoidPrevState != GameController.Mode.NONE && avoidPrevState == GM.Instance.gameController.PreviousMode) == false))
				{
					// force sends without checking for a car or an avatar.
					if (force)
					{
						sent = true;
						GM.Instance.Event(eventType, command, data);
						return;
					}

					CarLogic logic = other.GetComponentInParent<CarLogic>();
					if (logic != null)
					{
						switch (logic.AiMode)
						{
							case AIMode.Police:
							case AIMode.Race:
								// Police and race cars fire only with triggerByTowedCar; with
								// requiredStop, a speed under 1.0 counts as stopped.
								if (triggerByTowedCar && (!requiredStop || logic.speed < 1.0f))
								{
									sent = true;
									GM.Instance.Event(eventType, command, data);
								}
								break;
							case AIMode.Taxi:
								if (!requiredStop || logic.speed < 1.0f)
								{
									sent = true;
									GM.Instance.Event(eventType, command, data);
								}
								break;
							default:
								{
									if (triggerByPlayerCar && logic.Driver != null && logic.Driver.isPlayer)
									{
										if (!requiredStop || logic.speed < 1.0f)
										{
											sent = true;
											GM.Instance.Event(eventType, command, data);
										}
									}
									// trigger only when finished cars are near racing spot
									else if(!triggerByPlayerCar && stopFinishedCars && logic.Driver != null)
									{
										if (!requiredStop || logic.speed < 1.0f)
										{
											sent = true;
											// For finished non-player cars, the car's name is sent
											// as data instead of the configured data.
											GM.Instance.Event(eventType, command, logic.Name);
										}
									}
								}
								break;
						}
					}
					else if (other.gameObject == GM.Instance.Player.AvatarCollider)
					{
						LocoAvatar avatar = GM.Instance.Player.Avatar;
						if (avatar != null)
						{
							// Equivalent to !requiredStop || avatar.Idle.
							if ((avatar.Idle && requiredStop) || !requiredStop)
							{
								sent = true;
								GM.Instance.Event(eventType, command, data);
							}
						}
					}
				}
			}
		}
	}
}
