/*
 * Achievement "the_fanatic", reported under the same platform id, completes once the profile
 * records at least one fanatic race.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementTheFanatic : AchievementBase
	{
		public override string id
		{
			get
			{
				return "the_fanatic";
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
			return Profile.Instance.fanaticRaces > 0;
		} // IsCompleted
	}
}
