/*
 * Sets the sibling ReflectionProbe's intensity from TimeOfDay_DayNight events, blending night to
 * day intensity by the event value.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class TOD_ReflectionProbe:MonoBehaviour
	{
		public float dayIntensity = 1f;
		public float nightIntensity = 0.75f;

		ReflectionProbe reflectionProbe;

		void Awake()
		{
			// Get objects
			reflectionProbe = this.gameObject.GetComponent<ReflectionProbe>();
		}

		void OnEnable()
		{
			GM.OnGameEvent += ProcessGameEvent;
		}
		
		void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}

		public void ProcessGameEvent(string eventName, string data)
		{
			if (eventName == "TimeOfDay_DayNight")
			{
				float value = 0f;
				if (float.TryParse(data, out value))
				{
					// With the defaults, 0.5 gives 0.75 + 0.25 × 0.5 = 0.875; Mathf.Lerp clamps
					// the value to 0..1.
					reflectionProbe.intensity = Mathf.Lerp(nightIntensity, dayIntensity, value);
				}
			}
		}
	}
}
