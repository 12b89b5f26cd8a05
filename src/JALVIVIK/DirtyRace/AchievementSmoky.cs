/*
 * Achievement "smoky", reported under the same platform id, completes once the profile records at
 * least one smokey race.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementSmoky : AchievementBase
	{
		public override string id
		{
			get
			{
				return "smoky";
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
			return Profile.Instance.smokeyRaces > 0;
		} // IsCompleted
	}
}
