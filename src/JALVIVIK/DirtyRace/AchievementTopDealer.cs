/*
 * Achievement "top_dealer", reported under the same platform id, completes once the profile's
 * mostExpensiveCar value reaches 100000.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementTopDealer : AchievementBase
	{
		public override string id
		{
			get
			{
				return "top_dealer";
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
			return Profile.Instance.mostExpensiveCar >= 100000;
		} // IsCompleted
	}
}
