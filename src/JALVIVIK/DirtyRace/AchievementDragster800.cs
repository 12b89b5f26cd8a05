/*
 * Grants dragster_800 when any one of the listed Gutta 800 or BoodjaLake800 drag events has a best
 * result timed at 11.0 or less. An entry missing from bestResults is passed over rather than
 * failing the check.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementDragster800 : AchievementBase
{
    public readonly string[] races = {
        "Gutta.TimeLap_Drag_800", // Time attack  10.172 
        "Gutta.RaceLap_DragRaceAmateur_800", // Amateur drag race  10.587 
        "Gutta.RaceLap_DragRacePro_800", // Pro drag race  10.172
        // challenge
        "Gutta.RaceLap_BurningRubber_800",  // Burning Rubber  10.765

        "BoodjaLake800.TimeLap_Drag", // Time attack
        "BoodjaLake800.DragRaceAmateur", // Amateur drag race
        "BoodjaLake800.Drag", // Pro drag race

    };
    
    public override string id => "dragster_800";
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
                // The time bound is inclusive and position 0 is excluded; e.g. 10.9 at position 2
                // qualifies, while 11.05 at position 1 does not.
                if (result.position != 0 && result.time <= 11.0f)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
}
