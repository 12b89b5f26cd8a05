/*
 * Singleton that decides which treasure prefabs exist in each scene. The constructor reads a
 * comma-separated list of treasure names per scene from localisation keys and loads the saved
 * state. ManageTreasures rerolls once the expiry time has passed: it deletes the saved contents of
 * the previous treasures, picks up to numberOfTreasures names per scene and sets a new expiry. It
 * then instantiates the chosen prefabs that belong to the active scene under a "/Treasures" root
 * and calls Init on each container. The rolled state is only persisted when Save is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using JALVIVIK.Avatar;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public sealed class TreasureManager
	{
		public const string treasurePath = "Prefabs/Treasure";
		/// <summary>
		/// Measured in days; multiplied by GM.OneDay to get profile time.
		/// </summary>
		private double expirationInDays = 0.5;
		private int numberOfTreasures = 8;
		private List<string> treasures = new List<string>();
		private string[] scenes = new string[] { "Redland", "Boodja", "Yanagin" };
		private Dictionary<string, HashSet<string>> locations = new Dictionary<string, HashSet<string>>();
		private double expiryTime = 0.0;

		/// <summary>
		/// Created when the class is first used, so I18n and Profile must already be usable at that
		/// point.
		/// </summary>
		private static readonly TreasureManager instance = new TreasureManager();
		public static TreasureManager Instance
		{
			get
			{
				return instance;
			}
		}

		private TreasureManager()
		{
			for (int i = 0; i < scenes.Length; ++i)
			{
				var scene = scenes[i];
				string key = String.Format("common.treasure.{0}", scene);
				if (I18n.Instance.ContainsKey(key))
				{
					var tags = I18nExtension.i18n(key);
					if (!String.IsNullOrEmpty(tags))
						locations[scene] = new HashSet<string>(tags.Split(','));
				}
			}
			Load();
		}

		private void Load()
		{
			byte[] data = Profile.Instance.saveManager.GetByteArray("treasures");

			VProp prop = new VProp();
			if (prop.Deserialize(data))
			{
				SetProp(prop);
			}
		}

		public void Save()
		{
			var saveManager = Profile.Instance.saveManager;
			VProp prop = GetProp();
			saveManager.SetByteArray("treasures", prop.Serialize());
		}

		public void ManageTreasures()
		{
			string scene = SceneManager.GetActiveScene().name;

			GameObject parent = GameObject.Find("/Treasures");
			if (parent == null)
			{
				parent = new GameObject("Treasures");
			}

			// An expiryTime of 0 means no roll has happened yet; with 0.5 the next reroll comes
			// half a day of profile time later.
			if (expiryTime == 0.0 || expiryTime < Profile.time)
			{
				expiryTime = Profile.time + expirationInDays * GM.OneDay;
				var saveManager = Profile.Instance.saveManager;
				for (int i = 0; i < treasures.Count; i++)
                {
					var key = String.Format("treasure.{0}", treasures[i]);
                    if(saveManager.HasKey(key))
                    {
						// Deleting "treasure.<name>" clears the list TreasureContainer saved, so
						// its next Init rolls new contents.
						saveManager.DeleteKey(key);
                    }
                }
				treasures.Clear();
				for (int i = 0; i < scenes.Length; ++i)
				{
					SelectTreasures(scenes[i]);
				}
			}

			for (int i = 0; i < treasures.Count; ++i)
			{
				string key = treasures[i];
				// Resolves to the first scene whose set contains the name; names without a scene
				// are skipped.
				string location = GetLocation(key);

				if (String.IsNullOrEmpty(location))
				{
					continue;
				}

				if (scene == location)
				{
					// For example "Prefabs/Treasure/Redland/<name>".
					var prefab = Resources.Load<GameObject>(String.Format("{0}/{1}/{2}", treasurePath, location, key));
					GameObject obj = UnityEngine.Object.Instantiate(prefab);
					obj.transform.SetParent(parent.transform, false);
					// The rename ties the container to its save key and to the data of
					// "found_treasure" events.
					obj.name = key;
					var container = obj.GetComponent<TreasureContainer>();
					if (container != null)
					{	
						container.Init();
					}
				}
			}
		}

		private string GetLocation(string treasure)
		{
			foreach (var kvp in locations)
			{
				if (kvp.Value.Contains(treasure))
				{
					return kvp.Key;
				}
			}
			return null;
		}

		public void RemoveTreasures()
		{
			string scene = SceneManager.GetActiveScene().name;

			GameObject parent = GameObject.Find("/Treasures");
			if (parent != null)
			{
				for (int i = parent.transform.childCount - 1; i >= 0; i--)
				{
					UnityEngine.Object.Destroy(parent.transform.GetChild(i).gameObject);
				}
			}
		}

		private void SelectTreasures(string scene)
		{
			if (!locations.ContainsKey(scene))
				return;

			var values = locations[scene];
			// A scene with numberOfTreasures names or fewer contributes all of them; otherwise
			// distinct names are drawn at random until 8 are added.
			if (values.Count <= numberOfTreasures)
			{
				foreach (string s in values)
				{
					treasures.Add(s);
				}

				return;
			}

			string[] arr = new string[values.Count];
			values.CopyTo(arr);
			int n = 0;
			while (n != numberOfTreasures)
			{
				int random = UnityEngine.Random.Range(0, arr.Length);
				string key = arr[random];
				// The check runs against picks from every scene, not only this one.
				if (!treasures.Contains(key))
				{
					treasures.Add(key);
					++n;
				}
			}
		}

		public void SetProp(VProp newProp)
		{
			// Without a saved "expiryTime" the current value is kept.
			expiryTime = newProp.GetDouble("expiryTime", expiryTime);
			treasures.Clear();
			string collection = newProp.GetString("treasures", "");
			if (!String.IsNullOrEmpty(collection))
			{
				treasures = new List<string>(collection.Split(','));
			}
		}

		public VProp GetProp()
		{
			VProp prop = new VProp();
			prop.SetDouble("expiryTime", expiryTime);
			// Joined with commas to match the Split in SetProp.
			prop.SetString("treasures", String.Join(",", treasures.ToArray()));
			return prop;
		}
	}
}
