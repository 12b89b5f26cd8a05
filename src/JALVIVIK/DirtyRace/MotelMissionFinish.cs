/*
 * Final tutorial state: shows Charlie's closing dialog and, on the mission_end UI event, marks
 * itself complete, finishes the mission and turns profile saving back on.
 */
using System;

namespace JALVIVIK.DirtyRace
{
  public class MotelMissionFinish : MissionState
  {
      public MotelMissionFinish(Mission mission, int id): base(mission, id) {
      }

    public override bool OnEnter(GameController.Mode mode) {
        mission.Dialog("motel_finish", true, 0f, "charlie");
        return true;
    }
    public override bool HasHelp() { return false; }
    public override void OnEvent(GameEventType type, String eventName, String data)
    { 
        if(type == GameEventType.UI && eventName == "mission_end") {
            isComplete = true;
            mission.Finish(false);
            Profile.Instance.EnableSave = true;
        }
    }
  } // class
}
