/*
 * Completes as soon as Profile.Instance.newspaperCars is at least 1.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
public class AchievementFirstCar : AchievementBase
{
    public override string id => "first_car";
    public override string platformId => id;

    public override bool IsCompleted()
    {
        return Profile.Instance.newspaperCars >= 1;
    }
}
}
