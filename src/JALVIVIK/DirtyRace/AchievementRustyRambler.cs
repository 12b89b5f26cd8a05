/*
 * Achievement "rusty_rambler" completes only when the current player has a first-place best result
 * in each of the sixteen listed DoogaMine races, looked up in the profile's best results.
 */
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementRustyRambler : AchievementBase
	{
		public readonly string[] races =
		{
			"DoogaMine.TimeLap",
			"DoogaMine.RaceLap_GoldenHole",
			"DoogaMine.RaceLap",
			"DoogaMine.RaceLap_BlackHole",
			"DoogaMine.RaceLap_AmateurCup",
			"DoogaMine.RaceLap_WaleaFactory",
			"DoogaMine.TimeLap_Reverse",
			"DoogaMine.RaceLap_NarnooAmateur",
			"DoogaMine.RaceLap_WanjaGoldDigger",
			"DoogaMine.RaceLap_ButhanbangGoldenRoad",
			"DoogaMine.RaceLap_Reverse",
			"DoogaMine.RaceLap_GoldRush",
			"DoogaMine.RaceLap_ShadowRun",
			"DoogaMine.Challenge",
			"DoogaMine.RaceLap_AllStars",
			"DoogaMine.RaceLap_AllStars_Reverse"
		};

		public override string id
		{
			get
			{
				return "rusty_rambler";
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
				// Keys join player name and race with a dot, e.g. player P1 and DoogaMine.TimeLap
				// give P1.DoogaMine.TimeLap.
				string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]);
				// A missing result or any place other than first fails at once.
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
