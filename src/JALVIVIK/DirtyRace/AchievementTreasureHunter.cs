/*
 * Achievement "treasure_hunter", reported under the same platform id, completes once the profile's
 * treasure count reaches 10.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementTreasureHunter : AchievementBase
	{
		public override string id
		{
			get
			{
				return "treasure_hunter";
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
			return Profile.Instance.numberOfTreasures >= 10;
		} // IsCompleted
	}
}
