/*
 * Grants magurist once Magura Heaven has been won at Gutta, on the Big Oval, at Yanagin and at
 * MountYanagin.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementMagurist : AchievementBase
{
    public readonly string[] races = {
        "Gutta.RaceLap_MaguraHeaven", // Magura Heaven
        "Gutta.RaceLap_MaguraHeaven_BigOval", // Magura Heaven at Big Oval

        "Yanagin.RaceLap_MaguraHeaven",   // Magura Heaven
        "MountYanagin.RaceLap_MaguraHeaven",   // Magura Heaven

    };
    public override string id => "magurist";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// Keys take the form <player name>.<race id>; all four must exist with position 1 for
			// the loop to reach true.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
