/*
 * Achievement "underground" completes when any stored best result, under any player key, is a
 * street race won in first place; an empty result table never completes it.
 */
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementUnderground : AchievementBase
	{

		public override string id
		{
			get
			{
				return "underground";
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

			foreach(KeyValuePair<string, RaceResult> r in results)
			{
				if (r.Value.mode == Race.Mode.STREETRACE && r.Value.position == 1)
				{
					return true;
				}
			}

			return false;
		} // IsCompleted
	}
}
