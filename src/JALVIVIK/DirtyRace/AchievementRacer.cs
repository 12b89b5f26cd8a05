/*
 * Completes once Profile.Instance.racepoints is 500 or more.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
public class AchievementRacer : AchievementBase
{
	public override string id => "racer";
	public override string platformId => id;

	public override bool IsCompleted()
	{
		return Profile.Instance.racepoints >= 500;
	}
}
}
