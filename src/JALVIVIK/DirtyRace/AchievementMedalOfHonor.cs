/*
 * Completes only when Profile.time strictly exceeds 365 times GM.OneDay; equality is not enough.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
public class AchievementMedalOfHonor : AchievementBase
{
    public override string id => "medal_of_honor";
    public override string platformId => id;

    public override bool IsCompleted()
    {
        return Profile.time > 365d * GM.OneDay;
    }
}
}
