/*
 * Completes once Profile.Instance.dealerpoints is 500 or more.
 */
namespace JALVIVIK.DirtyRace
{
public class AchievementDealer : AchievementBase
{
	public override string id => "dealer";
	public override string platformId => id;

	public override bool IsCompleted()
	{
		return Profile.Instance.dealerpoints >= 500;
	}
}
}
