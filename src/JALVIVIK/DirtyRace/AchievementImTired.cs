/*
 * Reads the static Home.sleepCounter rather than a profile field; completes at 5 or more.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
public class AchievementImTired : AchievementBase
{
    public override string id => "im_tired";
    public override string platformId => id;

    public override bool IsCompleted()
    {
        return Home.sleepCounter >= 5;
    }
}
}
