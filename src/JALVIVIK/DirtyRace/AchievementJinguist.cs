/*
 * Grants jinguist once Jingu Paradise has been won on both the regular Gutta layout and the Big
 * Oval.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementJinguist : AchievementBase
{
    public readonly string[] races = {
         "Gutta.RaceLap_JinguParadise",  // Jingu Paradise
         "Gutta.RaceLap_JinguParadise_BigOval", // Jingu Paradise at Big Oval
    };

    public override string id => "jinguist";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (!results.ContainsKey(key)) return false;
            // Any best result other than first place, or no result at all, returns false.
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
