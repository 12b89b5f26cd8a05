/*
 * Grants buthanbangist once the player has won all four Buthanbang events, one each at Imalona,
 * Yanagin, MountYanagin and DoogaMine.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementButhanbangist : AchievementBase
{
    public readonly string[] races = {
         "Imalona.RaceLap_ButhanbangDesertRun",   // Buthanbang Desert Run
         "Yanagin.RaceLap_ButhanbangForestRun",   // Buthanbang Forest Run
         "MountYanagin.RaceLap_ButhanbangCliffhanger",    // Buthanbang Cliffhanger
         "DoogaMine.RaceLap_ButhanbangGoldenRoad" // Buthanbang Golden Road
    };

    public override string id => "buthanbangist";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// Each id is prefixed with the player name and a dot; a missing key or any position
			// other than 1 returns false at once.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
