using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
/// <summary>
/// Requires winning all 15 MountYanagin entries, the challenge and both All Stars directions
/// included.
/// </summary>
public class AchievementHillClimber : AchievementBase
{
    public readonly string[] races = {
        "MountYanagin.TimeLap", // Time Lap
        "MountYanagin.RaceLap",  // Hills Amateur Cup
        "MountYanagin.RaceLap_DarkMountain", // Dark Mountain Cup
        "MountYanagin.RaceLap_PananiaContest", // Pania Contest
        "MountYanagin.RaceLap_ButhanbangCliffhanger",   // Buthanbang Cliffhanger
        "MountYanagin.TimeLap_Reverse", // Mirror Time Lap
        "MountYanagin.RaceLap_Reverse",  // Mirror Amateur Cup
        "MountYanagin.Challenge", // Mount Yanagin Challenge
        "MountYanagin.RaceLap_WanjaHillclimb", // Wanja Hillclimb
        "MountYanagin.RaceLap_MaguraHeaven",   // Magura Heaven
        "MountYanagin.RaceLap_ProCup", // Pro Cup
        "MountYanagin.RaceLap_KingOfTheHill", // King of the Hill
        "MountYanagin.RaceLap_ShadowRun",    // Shadow Run
        // Endless Race in Mount Yanagin
        "MountYanagin.RaceLap_AllStars",  // All Stars
        "MountYanagin.RaceLap_AllStarsReverse",  // All Stars in Reverse
    };
    
    public override string id => "hill_climber";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// For player P the first key is "P.MountYanagin.TimeLap".
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            // Returns on the first missing or non-winning race.
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
