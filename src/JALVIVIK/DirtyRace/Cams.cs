/*
 * Holds the scene's camera sets and finds one by name. Awake deactivates every child of each set,
 * so no set camera starts active. GetCameraSet matches Set_ plus the given name, so Race finds
 * Set_Race. It returns null for a null or empty name or when nothing matches.
 */
using System;
using System.Collections;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Cams : MonoBehaviour
	{
		public GameObject[] CameraSets;

		private void Awake()
		{
			GameObject[] cameraSets = CameraSets;
			foreach (GameObject gameObject in cameraSets)
			{
				Transform transform = gameObject.transform;
				IEnumerator enumerator = transform.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						Transform transform2 = (Transform)enumerator.Current;
						transform2.gameObject.SetActive(false);
					}
				}
				finally
				{
					IDisposable disposable;
					if ((disposable = (enumerator as IDisposable)) != null)
					{
						disposable.Dispose();
					}
				}
			}
		}

		public GameObject GetCameraSet(string name)
		{
			if (name != null && name.Length > 0)
			{
				GameObject[] cameraSets = CameraSets;
				foreach (GameObject gameObject in cameraSets)
				{
					string b = "Set_" + name;
					if (gameObject != null && gameObject.name == b)
					{
						return gameObject;
					}
				}
			}
			return null;
		}
	}
}
