using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
/// <summary>
/// Requires first place in all 13 Redland races listed, the challenge included.
/// </summary>
public class AchievementBackyardBonehead : AchievementBase
{
    public readonly string[] races = {
        "Redland.TimeLap", // Time Lap
        "Redland.RaceLap_CoffeeRun",  // Coffee Run
        "Redland.RaceLap_WaleaCup",   // Walea Cup
        "Redland.RaceLap",  // Backyard Amateur Cup
        "Redland.RaceLap_MoonlightRun", // Moonlight Run
        "Redland.RaceLap_AmateurCup", // Clan Cup
        "Redland.RaceLap_WaleaFactory", // Walea Factory
        "Redland.TimeLap_Reverse", // Mirror Time Lap
        "Redland.RaceLap_NarnooAmateur",  // Outback Amateur Cup
        "Redland.RaceLap_Reverse",  // Mirror Amateur Cup
        "Redland.RaceLap_BackyardBattle", // Scorched Earth
        "Redland.RaceLap_ShadowRun",    // Shadow Run

        // challenge at Redland
        "Redland.Challenge",  // Redland Challenge 
    };
    
    public override string id => "backyard_bonehead";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// Same key scheme as bestResults, e.g. "P.Redland.TimeLap" for player P.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            // Stops at the first race that is missing or not won; an empty list would count as
            // completed.
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
