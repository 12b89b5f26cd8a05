/*
 * Completes once Profile.Instance.highestCartValue reaches 100000 or more; the bound is inclusive.
 */
namespace JALVIVIK.DirtyRace
{
public class AchievementBigSpender : AchievementBase
{
    public override string id => "big_spender";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        return Profile.Instance.highestCartValue >= 100000;
    }
}
}
