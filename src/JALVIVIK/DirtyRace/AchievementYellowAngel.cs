/*
 * Achievement "yellow_angel", reported under the same platform id, completes once the profile's
 * yellowAngel value reaches 10.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementYellowAngel : AchievementBase
	{
		public override string id
		{
			get
			{
				return "yellow_angel";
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
			return Profile.Instance.yellowAngel >= 10;
		} // IsCompleted
	}
}
