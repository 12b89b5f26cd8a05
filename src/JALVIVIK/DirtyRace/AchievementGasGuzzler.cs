/*
 * Completes once Profile.Instance.numberOfRefuels reaches 50 or more.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
public class AchievementGasGuzzler : AchievementBase
{
    public override string id => "gas_guzzler";
    public override string platformId => id;

    public override bool IsCompleted()
	{

        return Profile.Instance.numberOfRefuels >= 50;
    }
}
}
