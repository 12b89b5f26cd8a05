/*
 * Completes once Profile.Instance.mechanicpoints is 500 or more.
 */
namespace JALVIVIK.DirtyRace
{
public class AchievementMechanic : AchievementBase
{
	public override string id => "mechanic";
	public override string platformId => id;

	public override bool IsCompleted()
	{
		return Profile.Instance.mechanicpoints >= 500;
	}
}
}
