/*
 * Completes once Profile.Instance.prizeCars holds at least one entry.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
public class AchievementPinkSlip : AchievementBase
{
    public override string id => "pink_slip";
    public override string platformId => id;

    public override bool IsCompleted()
    {
        return Profile.Instance.prizeCars.Count > 0;
    }
}
}
