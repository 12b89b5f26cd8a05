using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
/// <summary>
/// Needs first place in all 15 Yanagin entries, including both All Stars directions and the
/// challenge.
/// </summary>
public class AchievementForrestRunner : AchievementBase
{
    public readonly string[] races = {
        "Yanagin.TimeLap", // Time Lap
        "Yanagin.RaceLap",  // Forest Amateur Cup
        "Yanagin.RaceLap_DarkWood", // Dark Wood Cup
        "Yanagin.RaceLap_PananiaContest", // Pania Contest
        "Yanagin.RaceLap_MaguraHeaven",   // Magura Heaven
        "Yanagin.RaceLap_ButhanbangForestRun",   // Buthanbang Forest Run
        "Yanagin.RaceLap_WanjaHillclimb", // Wanja Hillclimb
        "Yanagin.RaceLap_Reverse",  // Mirror Amateur Cup
        "Yanagin.TimeLap_Reverse", // Mirror Time Lap

        "Yanagin.RaceLap_ProCup", // Pro Cup
        // challenge at Yanagin
        "Yanagin.Challenge", // Yanagin Challenge 
        "Yanagin.RaceLap_BadwoodRun", // Badwood Style
        "Yanagin.RaceLap_ShadowRun", // Shadow Run
        "Yanagin.RaceLap_AllStarsReverse",  // All Stars in Reverse
        // Endless Race in Yanagin
        "Yanagin.RaceLap_AllStars",  // All Stars
    };

    public override string id => "forrest_runner";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// Keys are player-scoped, so another player's wins in the same races do not count.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
			if (!results.ContainsKey(key)) return false;
            // A stored result that is not first place fails the achievement.
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
