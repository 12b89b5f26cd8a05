/*
 * Achievement "the_collector", reported under the same platform id, completes once the profile's
 * car list holds 15 or more cars.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementTheCollector : AchievementBase
	{
		public override string id
		{
			get
			{
				return "the_collector";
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
			return Profile.Instance.CarList.Count >= 15;
		} // IsCompleted
	}
}
