/*
 * Puts an object back where it stood at Awake, world position and local rotation, whenever GM
 * reports a game mode change. A "ResetShopBoard" event resets it only when the event data equals
 * this object's name.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class ObjectRepositionerDriveMode : MonoBehaviour
	{
		private Vector3 originalPosition;
		private Quaternion originalRotation;
		
		private void Awake()
		{
			originalPosition = transform.position;
			originalRotation = transform.localRotation;
		}
		
		private void OnEnable()
		{
			GM.OnGameEvent += ProcessGameEvent;
		}
		
		private void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}
		
		private void ProcessGameEvent(string eventName, string data)
		{
			switch(eventName)
			{
				case "GameModeChanged":
					transform.position = originalPosition;
					transform.localRotation = originalRotation;
					break;
				case "ResetShopBoard":
					// Matching by GameObject name means every object with that name resets
					// together.
					if (data == gameObject.name)
					{
						transform.position = originalPosition;
						transform.localRotation = originalRotation;
					}
					break;
			}
		}
		
	}
}
