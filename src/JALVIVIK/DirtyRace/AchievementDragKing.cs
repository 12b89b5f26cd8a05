using System.Collections.Generic;


namespace JALVIVIK.DirtyRace
{
/// <summary>
/// Needs a win in all three events at each BoodjaLake distance, nine results in total.
/// </summary>
public class AchievementDragKing : AchievementBase
{
    public readonly string[] races = {
        "BoodjaLake400.TimeLap_Drag", // Time attack
        "BoodjaLake400.DragRaceAmateur", // Amateur drag race
        "BoodjaLake400.Drag", // Pro drag race

        "BoodjaLake800.TimeLap_Drag", // Time attack
        "BoodjaLake800.DragRaceAmateur", // Amateur drag race
        "BoodjaLake800.Drag", // Pro drag race

        "BoodjaLake1600.TimeLap_Drag", // Time attack
        "BoodjaLake1600.DragRaceAmateur", // Amateur drag race
        "BoodjaLake1600.Drag", // Pro drag race
    };
    
    public override string id => "drag_king";
    public override string platformId => id;

    public override bool IsCompleted()
	{
        Dictionary<string, RaceResult> results = Profile.Instance.bestResults;
        for (int i = 0; i < races.Length; i++)
        {
			// Distance is part of the area name, so "P.BoodjaLake400.Drag" and
			// "P.BoodjaLake800.Drag" are separate keys.
			string key = string.Format("{0}.{1}", GM.Instance.Player.Name, races[i]); 
            if (!results.ContainsKey(key)) return false;
            if (results[key].position != 1) return false;
        }
        return true;
    }
}
}
