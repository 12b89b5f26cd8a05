/*
 * Grants asphalt_autocrat once the player has a first-place best result on every Gutta event in
 * races, including the challenge and Big Oval variants. IsCompleted builds a per-player key for
 * each entry, looks it up in Profile.Instance.bestResults and stops at the first entry that is
 * missing or not a win.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementAsphaltAutocrat : AchievementBase
{
    /// <summary>
    /// Race ids without the player prefix; each id added here becomes one more required win.
    /// </summary>
    public readonly string[] races = {
        "Gutta.TimeLap", // Time Lap
        "Gutta.RaceLap", // Amateur Cup
        "Gutta.RaceLap_MaguraHeaven",   // Magura Heaven
        "Gutta.RaceLap_ProCup", // Pro Cup
        "Gutta.RaceLap_WanjaRevenge", // Wanja Revenge
        "Gutta.RaceLap_PananiaContest", // Pania Contest
        "Gutta.TimeLap_Reverse", // Coaster Time Lap
        "Gutta.RaceLap_Reverse",  // Coaster Amateur Cup
        "Gutta.RaceLap_JinguParadise",  // Jingu Paradise
        "Gutta.RaceLap_EarthquakeRun",  // Earthquake Run
        "Gutta.RaceLap_AllStars",   // All Stars
        // challenge at Gutta
        "Gutta.Challenge",
        // Big Oval
        "Gutta.TimeLap_BigOval",
        "Gutta.RaceLap_BigOval",
        "Gutta.TimeLap_Reverse_BigOval",
        "Gutta.RaceLap_Reverse_BigOval",
        // Gutta Endless
        "Gutta.RaceLap_EarthquakeRun_BigOval",
        "Gutta.RaceLap_MaguraHeaven_BigOval",
        "Gutta.RaceLap_WanjaRevenge_BigOval",
        "Gutta.RaceLap_PananiaContest_BigOval",
        "Gutta.RaceLap_JinguParadise_BigOval",
        "Gutta.RaceLap_ProCup_BigOval",
        "Gutta.RaceLap_AllStars_BigOval",
    };

    public override string id => "asphalt_autocrat";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// The key is the player name, a dot, then the race id, e.g. <name>.Gutta.TimeLap, so
			// results stored under another player name never count.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (!results.ContainsKey(key)) return false;
            // Only position 1 passes; a recorded second place fails the whole check just as a
            // missing result does.
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
