/*
 * Grants narnooist once the Outback Amateur Cup has been won at Redland, Imalona and DoogaMine.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementNarnooist : AchievementBase
{
    public readonly string[] races = {
        "Redland.RaceLap_NarnooAmateur",  // Outback Amateur Cup Redland
        "Imalona.RaceLap_NarnooAmateur",  // Outback Amateur Cup Imalona
        "DoogaMine.RaceLap_NarnooAmateur",  // Outback Amateur Cup DoogaMine
    };

    public override string id => "narnooist";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// Each race id is prefixed with the player name; a missing key or a position other
			// than 1 ends the check with false.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
