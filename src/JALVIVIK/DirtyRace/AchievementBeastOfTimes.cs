using System.Collections.Generic;


namespace JALVIVIK.DirtyRace
{
/// <summary>
/// Mixes time laps, dragstrips and night races across every area; all 29 must be won with position
/// 1, not just run with a good time.
/// </summary>
public class AchievementBeastOfTimes : AchievementBase
{
    /// <summary>
    /// Several entries also appear in other achievement lists, and one win satisfies all of them
    /// because results are stored per key.
    /// </summary>
    public readonly string[] races = {
        // Backyard
        "Redland.TimeLap", // Time Lap
        "Redland.TimeLap_Reverse", // Mirror Time Lap

        // Desert
        "Imalona.TimeLap", // Time Lap
        "Imalona.TimeLap_Reverse", // Mirror Time Lap

        // Asphalt
        "Gutta.TimeLap", // Time Lap
        "Gutta.TimeLap_Reverse", // Coaster Time Lap
        "Gutta.TimeLap_Drag", // Frostback 1 Mile Dragstrip
        "Gutta.TimeLap_Drag_800", // Frostback .5 Mile Dragstrip 
        // Big Oval
        "Gutta.TimeLap_BigOval",
        "Gutta.TimeLap_Reverse_BigOval",

        // Forrest
        "Yanagin.TimeLap", // Time Lap
        "Yanagin.TimeLap_Reverse", // Mirror Time Lap

        // Hills
        "MountYanagin.TimeLap", // Time Lap
        "MountYanagin.TimeLap_Reverse", // Mirror Time Lap

        // Mine
        "DoogaMine.TimeLap", // Time Lap
        "DoogaMine.TimeLap_Reverse", // Mirror Time Lap

        // Dragstrip
        "BoodjaLake400.TimeLap_Drag", // .25 Mile Dragstrip
        "BoodjaLake800.TimeLap_Drag", // .5 Mile Dragstrip 
        "BoodjaLake1600.TimeLap_Drag", // 1 Mile Dragstrip

        // Backyard
        "Redland.RaceLap_MoonlightRun", // Moonlight Run
        "Redland.RaceLap_ShadowRun",    // Shadow Run

        // Desert
        "Imalona.RaceLap_DarkDesert", // Dark Desert Cup
        "Imalona.RaceLap_ShadowRun",    // Shadow Run

        // Forrest 
        "Yanagin.RaceLap_DarkWood", // Dark Wood Cup
        "Yanagin.RaceLap_ShadowRun",    // Shadow Run

        // Hills 
        "MountYanagin.RaceLap_DarkMountain", // Dark Mountain Cup
        "MountYanagin.RaceLap_ShadowRun",    // Shadow Run

        // Mine 
        "DoogaMine.RaceLap_BlackHole", // Black Hole Cup
        "DoogaMine.RaceLap_ShadowRun",    // Shadow Run
    };

    public override string id => "beast_of_times";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// Key is the player name, a dot, then the race entry.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            // A missing result fails immediately.
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
