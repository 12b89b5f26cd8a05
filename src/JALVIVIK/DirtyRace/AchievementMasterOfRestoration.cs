/*
 * Completes once Profile.Instance.restorationCount is 3 or more.
 */
namespace JALVIVIK.DirtyRace
{
public class AchievementMasterOfRestoration : AchievementBase
{
    public override string id => "master_of_restoration";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        return Profile.Instance.restorationCount >= 3;
    }
}
}
