using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
/// <summary>
/// All 15 Imalona entries must be won, the challenge and the endless All Stars race included.
/// </summary>
public class AchievementDesertDasher : AchievementBase
{
    public readonly string[] races = {
        "Imalona.TimeLap", // Time Lap
        "Imalona.RaceLap_CoffeeRun",  // Coffee Run
        "Imalona.RaceLap",  // Desert Amateur Cup
        "Imalona.RaceLap_AmateurCup", // Clan Cup
        "Imalona.RaceLap_DarkDesert", // Dark Desert Cup
        "Imalona.RaceLap_WaleaFactory", // Walea Factory Run
        "Imalona.TimeLap_Reverse", // Mirror Time Lap
        "Imalona.RaceLap_NarnooAmateur",  // Outback Amateur Cup
        "Imalona.RaceLap_WanjaCup", // Wanja Cup
        "Imalona.RaceLap_ButhanbangDesertRun",   // Buthanbang Desert Run
        "Imalona.RaceLap_Reverse",  // Mirror Amateur Cup
        "Imalona.RaceLap_SandstormRun", // Sandstorm Run
        "Imalona.RaceLap_ShadowRun",    // Shadow Run
        // Challenge at Imalona
        "Imalona.Challenge", // Imalona Challenge
        // Endless Race in Imalona
        "Imalona.RaceLap_AllStars",  // All Stars
    };

    public override string id => "desert_dasher";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// Keys match bestResults only when built as player name, dot, race entry.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            // An absent or non-first result ends the check with false.
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
