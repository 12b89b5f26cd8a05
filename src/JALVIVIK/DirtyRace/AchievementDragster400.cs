/*
 * Grants dragster_400 when any one of the listed Gutta or BoodjaLake400 drag events has a best
 * result timed at 7.0 or less. Unlike the win-every-race achievements, a missing entry is skipped
 * and the first qualifying result returns true.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementDragster400 : AchievementBase
{
    public readonly string[] races = {
        "Gutta.TimeLap_Drag", // Time attack  ~6.800
        "Gutta.RaceLap_DragRaceAmateur", // Amateur drag race ~7.1xx
        "Gutta.RaceLap_DragRacePro", // Pro drag race ~6.8xx
        // challenge
        "Gutta.RaceLap_BurningRubber",  // Burning Rubber   ~7.28

        "BoodjaLake400.TimeLap_Drag", // Time attack
        "BoodjaLake400.DragRaceAmateur", // Amateur drag race
        "BoodjaLake400.Drag", // Pro drag race
    };

    public override string id => "dragster_400";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (results.ContainsKey(key))
            {
                RaceResult result = results[key];
                // Both conditions must hold, and a position of 0 rules a result out whatever its
                // time; e.g. 6.95 at position 3 qualifies, while 7.01 at position 1 does not.
                if (result.position != 0 && result.time <= 7.0f)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
}
