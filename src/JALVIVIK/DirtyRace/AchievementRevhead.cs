/*
 * Achievement "revhead", reported under the same platform id, completes when the profile's driver
 * skill equals the REVHEAD level.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementRevhead : AchievementBase
	{
		public override string id
		{
			get
			{
				return "revhead";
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
            return Profile.Instance.skill == Driver.Skills.REVHEAD;
		} // IsCompleted
	}
}
