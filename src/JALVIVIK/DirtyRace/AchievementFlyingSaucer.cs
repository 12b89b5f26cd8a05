/*
 * Grants flying_saucer when the best result of either BulletRun event records a top speed of 500
 * or more. Every entry is checked with no early return, and finishing position plays no part.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementFlyingSaucer : AchievementBase
{
    public readonly string[] races = {
        "BulletRun.HitTheSpeed", // hit the speed
        
        "BulletRun.Challenge",  // Skyscrapers challenge
    };

    public override string id => "flying_saucer";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        bool topSpeedExceeded = false;
        for (int i = 0; i < races.Length; i++)
        {
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (results.ContainsKey(key))
            {
                // The comparison is inclusive: a topSpeed of exactly 500.0 sets the flag, and a
                // missing key leaves it unchanged.
                if (results[key].topSpeed >= 500.0f)
                {
                    topSpeedExceeded = true;
                }
            }
        }
        return topSpeedExceeded;
    }
}
}
