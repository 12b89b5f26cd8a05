/*
 * Achievement "waleist" completes only when the current player holds a first-place best result in
 * all four listed races; each key is the player name, a dot, then the race name.
 */
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementWaleist : AchievementBase
	{
		public readonly string[] races =
		{
			"Redland.RaceLap_WaleaCup",
			"Redland.RaceLap_WaleaFactory",
			"Imalona.RaceLap_WaleaFactory",
			"DoogaMine.RaceLap_WaleaFactory"
		};

		public override string id
		{
			get
			{
				return "waleist";
			}
		} // id

		public override string platformId
		{
			get
			{
				return this.id;
			}
		} // platformId

		public override bool IsCompleted()
		{
			Dictionary<string, RaceResult> results = Profile.Instance.bestResults;

			for (int i = 0; i < races.Length; i++)
			{
				string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]);
				// Stops at the first race with no result or one not won.
				if (!results.ContainsKey(key))
				{
					return false;
				}
				if (results[key].position != 1)
				{
					return false;
				}
			}

			return true;
		} // IsCompleted
	}
}
