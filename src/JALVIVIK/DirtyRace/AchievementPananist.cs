/*
 * Grants pananist once the PananiaContest race has been won at Gutta, on the Big Oval, at Yanagin
 * and at MountYanagin.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementPananist : AchievementBase
{
    public readonly string[] races = {
        "Gutta.RaceLap_PananiaContest", // Pania Contest
        "Gutta.RaceLap_PananiaContest_BigOval", // Pania Contest at Big Oval

        "Yanagin.RaceLap_PananiaContest", // Pania Contest
        "MountYanagin.RaceLap_PananiaContest", // Pania Contest

    };

    public override string id => "pananist";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// The lookup key is <player name>.<race id>; every one of the four must hold a
			// first-place result.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
