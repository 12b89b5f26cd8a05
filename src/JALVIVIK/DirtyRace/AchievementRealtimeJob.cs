/*
 * Achievement "realtime_job", reported under the same platform id, completes once the profile's
 * job income reaches 10000.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementRealtimeJob : AchievementBase
	{
		public override string id
		{
			get
			{
				return "realtime_job";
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
            return Profile.Instance.jobIncome >= 10000;
		} // IsCompleted
	}
}
