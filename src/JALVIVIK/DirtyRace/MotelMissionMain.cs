/*
 * Middle tutorial state that drives the sleep, leave and drive steps through the motel_slept,
 * motel_left and garage_reached semaphores. OnEnter restores the buttons and focus for whichever
 * step was reached. UI events advance the steps and save the profile, and entering GARAGE mode
 * completes the state.
 */
using System;
using JALVIVIK;
using JALVIVIK.DirtyRace;

namespace JALVIVIK.DirtyRace
{
  public class MotelMissionMain : MissionState
  {
      public MotelMissionMain(Mission mission, int id): base(mission, id) {
      }
      public override bool OnEnter(GameController.Mode mode) {
        // The latest step is checked first. After leaving, leave_home is sent again so the walk
        // step reruns. After sleeping, only Drive is enabled and Sleep is disabled; otherwise only
        // Sleep and the menu are offered.
        if(mission.GetSemaphoreValue("motel_left") == Mission.TaskState.DONE) {
            GM.Instance.Event(GameEventType.UI, "leave_home");
        }
        else if(mission.GetSemaphoreValue("motel_slept") == Mission.TaskState.DONE) {
            mission.EnableButton("Button_Drive", 0f, true);
            mission.FlashButton("Button_Drive", 0f, true);
            FocusManager.Instance.SetFocus("Button_Drive");
            mission.EnableButton("Button_Sleep", 0, false);
            mission.Dialog("motel_exit", true, 0f, "charlie");
        }
        else {
            mission.EnableButton("Button_Drive", 0, false);
            mission.EnableButton("MainIcon_Menu", 0f, true);
            mission.EnableButton("Button_Sleep", 0f, true);
            mission.FlashButton("Button_Sleep", 0f, true);
            FocusManager.Instance.SetFocus("Button_Sleep");
        }
        return true;
      }
      public override bool HasHelp() { return false; }
      public override void OnEvent(GameEventType type, String eventName, String data)
      {
          switch(type) {
              case GameEventType.UI:
              switch(eventName) {
                  case "home_wakeup":
                      // Guarded so a second wakeup does not repeat the dialog or the save.
                      if(mission.GetSemaphoreValue("motel_slept") == Mission.TaskState.UNFINISHED) {
                          mission.SetSemaphoreValue("motel_slept", Mission.TaskState.DONE);
                          mission.EnableButton("Button_Drive", 0f, true);
                          mission.FlashButton("Button_Drive", 0f, true);
                          FocusManager.Instance.SetFocus("Button_Drive");
                          mission.EnableButton("Button_Sleep", 0, false);
                          mission.Dialog("motel_exit", true, 0f, "charlie");
                          Profile.Instance.Save();
                      }
                      break;
                      case "leave_home":
                          mission.DialogClear();
                        mission.Dialog("motel_followpath", true, 0f, "charlie");
                        mission.SetSemaphoreValue("motel_left", Mission.TaskState.DONE);
                        CameraManager.Instance.Init("Walk", CameraManager.CMMode.Walk, null, null);
                        FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Walk, 
                            new Hint("common.hint.run", InputButton.Run),
                            new Hint("common.hint.walk", InputButton.WalkForward));
                        // Queues the remove_hint event handled below, which removes the hints only
                        // if the walk hints are still the ones shown.
                        GM.Instance.Event(GameEventType.UI, "remove_hint", HintID.Walk.ToString(), 7);
                        Profile.Instance.Save();
                        break;
                        case "remove_hint":
                            // Hint ids are compared by name, so a newer set of hints shown in the
                            // meantime stays in place.
                            if(FocusManager.Instance.GetHintID().ToString() == data) {
                                FocusManager.Instance.RemoveHints();
                            }
                        break;
                    }
                    break;
                case GameEventType.GAME:
                if(eventName == "GameModeChanged") {
                    // A mode change counts only when it lands in the garage.
                    if(GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE) {
                        mission.SetSemaphoreValue("garage_reached", Mission.TaskState.DONE);
                        isComplete = true;
                    }
                }
                break;
            }
      }
  } // class
}
