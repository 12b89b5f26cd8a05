/*
 * Achievement "wanjist" completes only when the current player holds a first-place best result in
 * all six listed races, looked up in the profile's best results by player name and race.
 */
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementWanjist : AchievementBase
	{
		public readonly string[] races =
		{
			"Imalona.RaceLap_WanjaCup",
			"Gutta.RaceLap_WanjaRevenge",
			"Gutta.RaceLap_WanjaRevenge_BigOval",
			"Yanagin.RaceLap_WanjaHillclimb",
			"MountYanagin.RaceLap_WanjaHillclimb",
			"DoogaMine.RaceLap_WanjaGoldDigger"
		};

		public override string id
		{
			get
			{
				return "wanjist";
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
				// E.g. player P1 and Gutta.RaceLap_WanjaRevenge look up the key
				// P1.Gutta.RaceLap_WanjaRevenge.
				string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]);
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
