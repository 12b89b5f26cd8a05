/*
 * First tutorial state: plays Charlie's intro dialog on entry and, when the UI reports
 * mission_start, accepts the mission and marks itself complete.
 */
using System;

namespace JALVIVIK.DirtyRace
{
  public class MotelMissionIntro : MissionState
  {
      public MotelMissionIntro(Mission mission, int id): base(mission, id) {
      }
      public override bool HasHelp() { return false; }
      public override bool OnEnter(GameController.Mode mode) {
          MotelMission tm = (MotelMission)mission;

          mission.Dialog("motel_intro", true, 0f, "charlie");
          return true;
      }
      public override void OnEvent(GameEventType type, String eventName, String data)
      { 
        if(type == GameEventType.UI && eventName == "mission_start") {
            mission.Accept();
            isComplete = true;
        }
      }
  } // class
}
