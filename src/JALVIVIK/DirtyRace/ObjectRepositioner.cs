/*
 * Puts an object back where it stood when it was created whenever a race restarts or becomes
 * ready. It stores the world position but the local rotation at Awake, and restores exactly those
 * two values.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class ObjectRepositioner : MonoBehaviour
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
			// Subscribes only while enabled, so a disabled object is not reset.
			GM.OnRaceEvent += ProcessRaceEvent;
		}
		
		private void OnDisable()
		{
			GM.OnRaceEvent -= ProcessRaceEvent;
		}
		
		private void ProcessRaceEvent(string eventName, string data)
		{
			switch(eventName)
			{
				case "Restart":
				case "Ready":
					transform.position = originalPosition;
					transform.localRotation = originalRotation;
					break;
			}
		}
		
	}
}
