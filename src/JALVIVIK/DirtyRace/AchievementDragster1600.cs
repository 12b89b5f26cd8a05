/*
 * Grants dragster_1600 when any one of the three BoodjaLake1600 drag events has a best result
 * timed at 18.0 or less. Missing entries are skipped, and the first qualifying result returns
 * true.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
public class AchievementDragster1600 : AchievementBase
{
    public readonly string[] races = {
        "BoodjaLake1600.TimeLap_Drag", // Time attack, 20.981 
        "BoodjaLake1600.DragRaceAmateur", // Amateur drag race  22.136
        "BoodjaLake1600.Drag", // Pro drag race 19.911
    };

    public override string id => "dragster_1600";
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
                // A result at position 0 never counts, whatever its time; e.g. 17.9 at position 3
                // qualifies, while 18.2 at position 1 does not.
                if (result.position != 0 && result.time <= 18.0f)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
}
