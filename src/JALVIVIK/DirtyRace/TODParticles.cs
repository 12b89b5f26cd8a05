/*
 * Tints a list of materials between night and day colours from TimeOfDay_Ambient events, and puts
 * their original tints back on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	public class TOD_Particles:MonoBehaviour
	{
		public List<TOD_MaterialProperty> materials = new List<TOD_MaterialProperty>();

		void Awake()
		{
			for(int i=0; i < materials.Count; i++)
			{
				TOD_MaterialProperty m = materials[i];
				// Caches the tint as found at load; OnDestroy writes it back so the changes do not
				// remain on the material.
				m.defaultColor = m.material.GetColor ("_TintColor");
				materials[i] = m;
			}
		}

		void OnEnable()
		{
			GM.OnGameEvent += ProcessGameEvent;
			UpdateColor(RenderSettings.ambientLight.r);
		}
		
		void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}

		void OnDestroy()
		{
			foreach(var item in materials)
			{
				item.material.SetColor("_TintColor", item.defaultColor);
			}
		}

		public void ProcessGameEvent(string eventName, string data)
		{
			if (eventName == "TimeOfDay_Ambient")
			{
				float value = 0f;
				if (float.TryParse(data, out value))
				{
					UpdateColor(value);
				}
			}
		}

		private void UpdateColor(float ambient)
		{
            foreach (var item in materials)
            {
                // Ambient 0 gives nightColor and 1 gives dayColor; Color.Lerp clamps values
                // outside that range.
                item.material.SetColor("_TintColor", Color.Lerp(item.nightColor, item.dayColor, ambient));
            }
		}
	}
}
