/*
 * Fills and runs the mission notepad panel for MissionControl's current mission. On enable it
 * registers with the menu button and FocusManager, then Redraw writes the labels and builds one
 * row per task under taskContainer. Redraw also sets the result badge and the cancel and help
 * buttons from the mission's record in completedMissions. The menu button or a right click hides
 * the window, and if the mission had ended, OnDisable then calls MissionControl.RemoveMission.
 */
using System;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
  public class MissionInfo : MonoBehaviour, IFocusHandler
  {
    public GameObject labels;
    public GameObject template;
    public GameObject taskContainer;

    /// <summary>
    /// Offset of the next task row from the template position; Redraw resets it, and each row moves
    /// it down by that row's height.
    /// </summary>
    Vector2 nextRawPosition = Vector2.zero;

    public GameObject exitButton;
    public GameObject cancelButton;
    public GameObject helpButton;

    public LocalizedText resultBadge;
    public Color greenColor;
    public Color redColor;

    private CanvasGroup canvasGroup;
    private void Awake() {
        canvasGroup = transform.GetComponent<CanvasGroup>();
        // Tells MissionControl the panel is open; OnDisable clears this again.
        MissionControl.Instance.missionInfo = this;
        GM.Instance.Event(GameEventType.GAME, "CheckMissionProgress");
    }

    /// <summary>
    /// Set by Redraw when every task is done or a result is recorded; it decides whether disabling
    /// the panel removes the mission.
    /// </summary>
    bool ended = false;

    private void OnEnable()
    {
        GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        // Redrawn on every enable, so the panel shows the mission's state each time it opens.
        Redraw();

        FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);
        FocusManager.Instance.FindFocus(this);
    }

    private void OnDisable() {
        FocusManager.Instance.RemoveHints();
        GM.Instance.UnregisterMenuButtonHandler(this.OnMenuButtonDown);

        GM.Instance.Event(GameEventType.UI, "missioninfo_close");

        MissionControl.Instance.missionInfo = null;

        // Closing the panel after the mission ended removes the mission that CompleteMission kept
        // for infoAtEnd.
        if(ended) {
            CloseMission();
        }

        FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);
    }

    private void Update() {
        // The right mouse button closes the panel, just like the menu button.
        if(Input.GetMouseButtonDown(1)) {
            HideNotepad();
        }
    }

    private void Redraw() {
      Mission mission = MissionControl.Instance.Mission;
      if(mission == null) {
        return;
      }

      // Remove old tasks
      foreach(Transform t in taskContainer.transform) {
        UnityEngine.Object.Destroy(t.gameObject);
      }
      nextRawPosition = Vector2.zero;

      // Marks the info as seen; MissionControl.MissionInfoPressed checks this before it reopens
      // FirstRaceMission.
      mission.InfoShown = true;

      //If we don't know the number plate, try to see if the current car has a plate
      //and is the same make/model of the mission vehicle
      if (String.IsNullOrEmpty(mission.GetNumberplate()) && GM.Instance.Player != null && GM.Instance.Player.car != null && GM.Instance.Player.car.name == mission.missionCar) {
          Stats stats = (Stats)GM.Instance.Player.car.Get("Stats", "Root");
          if (stats != null) {
              mission.activeCarLicense = stats.NumberPlate;
          }
      }

      if(labels != null) {
          foreach(Text t in labels.GetComponentsInChildren<Text>()) {
          // Labels are matched by the name of the child Text object; other Text children are left
          // as they are.
          switch(t.name) {
            case "Customer_value":
              t.text = I18nExtension.i18n("drivers."+mission.GetClient()+ ".name");
              break;
            case "Budget_value":
              t.text = mission.GetPrize(true);
              break;
            case "Requesttitle_value":
              t.text = mission.GetDescriptionTitle();
              break;
            case "Request_value":
              t.text = mission.GetDescription();
              break;
            case "Limit_value":
              t.text = mission.GetTimeLimit();
              break;
            case "License_value":
              t.text = mission.GetNumberplate();
              break;
          }
      }

      // A mission counts as ended once it has a record whose last result is anything but
      // UNFINISHED.
      bool isEnded = MissionControl.Instance.completedMissions.ContainsKey(mission.name) && MissionControl.Instance.completedMissions[mission.name].lastResult != Mission.Result.UNFINISHED;

      Mission.Task[] tasklist = mission.GetTasklist();
      bool finished = true;
      if (tasklist != null) {
          foreach (Mission.Task task in tasklist) {
              // Passing isEnded makes unfinished tasks show a red x once the mission has ended.
              AddTaskRow(task.name, task.state, isEnded);
              if (task.state != Mission.TaskState.DONE) {
                finished = false;
              }
          }
      }

      // A null or empty tasklist leaves finished true, so such a mission shows as ended.
      ended = finished || isEnded;

      this.resultBadge.enabled = finished || isEnded;

      // Cancel and help are hidden once all tasks are done or a result is recorded.
      cancelButton.SetActive(mission.IsCancellable() && !finished && !isEnded);
      helpButton.SetActive(!finished && mission.HasHelp() && !isEnded);

      if(isEnded) {
          switch(MissionControl.Instance.completedMissions[mission.name].lastResult) {
              case Mission.Result.COMPLETED:

                  // With no payout, the badge shows the localized success text by key; otherwise
                  // the key is cleared and the text is set directly to the paid message, with the
                  // amount in place of [payment].
                  if (mission.finishMoney == 0) {
                    resultBadge.Key = "mission.info.success";
                  } else {
                    resultBadge.Key = "";
                    resultBadge.text = I18nExtension.i18n("mission.info.paid").Replace("[payment]", I18n.Currency(mission.finishMoney));
                  }
                  this.resultBadge.color = this.greenColor;
                  break;
              case Mission.Result.FAILED:
                  this.resultBadge.Key = "mission.info.fail";
                  this.resultBadge.color = this.redColor;
                  break;
              case Mission.Result.TIMEOUT:
                  this.resultBadge.Key = "mission.info.timeout";
                  this.resultBadge.color = this.redColor;
                  break;
              case Mission.Result.SKIPPED:
                  this.resultBadge.Key = "mission.info.skip";
                  this.resultBadge.color = this.redColor;
                  break;
          }
          resultBadge.UpdateText();
      }
    }

      if (helpButton.activeSelf && cancelButton.activeSelf)
      {
          FocusManager.Instance.ShowHints( Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Missioninfo,
            new Hint("common.hint.close", InputButton.UICancel),
            new Hint("common.hint.help", InputButton.UISubmitSecondary),
            new Hint("common.hint.cancel_mission", InputButton.UISubmitThird));
      }
      else if (!helpButton.activeSelf && cancelButton.activeSelf)
      {
          FocusManager.Instance.ShowHints( Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Missioninfo,
            new Hint("common.hint.close", InputButton.UICancel),
            new Hint("common.hint.cancel_mission", InputButton.UISubmitThird));
      }
      else if (helpButton.activeSelf && !cancelButton.activeSelf)
      {
          FocusManager.Instance.ShowHints( Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Missioninfo,
            new Hint("common.hint.close", InputButton.UICancel),
            new Hint("common.hint.help", InputButton.UISubmitSecondary));
      }
      else
      {
          FocusManager.Instance.ShowHints( Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Missioninfo,
            new Hint("common.hint.close", InputButton.UICancel));
      }
    }

    /// <summary>
    /// Copies the template row under taskContainer, one row height below the previous row; with a
    /// 30-unit template the rows sit at offsets 0, -30 and -60. The Checkmark shows a green x for
    /// DONE and a red x for FAILED. For UNFINISHED it shows a blank, or a red x when haskey marks
    /// the mission as ended.
    /// </summary>
    private void AddTaskRow(String title, Mission.TaskState state, bool haskey) {
      GameObject go = GameObject.Instantiate(template);
      if(go != null) {
        go.transform.SetParent(taskContainer.transform, false);
        go.name = "task";

        go.GetComponent<RectTransform>().anchoredPosition = template.GetComponent<RectTransform>().anchoredPosition + nextRawPosition;
        nextRawPosition.y -= go.GetComponent<RectTransform>().sizeDelta.y;

        foreach(Text t in go.GetComponentsInChildren<Text>()) {
          if(t.name == "Description") {
            t.text = title;
          }
          else if(t.name == "Checkmark") {
            switch(state) {
              case Mission.TaskState.UNFINISHED:
                    t.text = " ";
                    if (haskey) {
                        t.text = "x";
                        t.color = this.redColor;
                    }
                    break;
              case Mission.TaskState.FAILED:
                t.text = "x";
                t.color = this.redColor;
                break;
              case Mission.TaskState.DONE:
                t.text = "x";
                t.color = this.greenColor;
                break;
            }
          }
        }
        // Copies take the template's active state, so each one is switched on here.
        go.SetActive(true);
      }
    }

    /// <summary>
    /// Opens Charlie's cancel dialog and destroys the panel; this method does not call
    /// RemoveMission itself.
    /// </summary>
    public void CancelMission() {
      GM.Instance.Dialog("Charlie", "charlie_cancel_misison", true);
      UnityEngine.Object.Destroy(this.gameObject);
    }

    public void CloseMission() {
        MissionControl.Instance.RemoveMission();
    }

      private void HideNotepad()
      {
          FocusManager.Instance.RemoveHints();
          // Hides the window named after this object through GM.
          GM.Instance.HideWindow(this.name);
      }

      private void OnMenuButtonDown()
      {
          HideNotepad();
      }

        /* FocusStuff */

        public FindFocusResult FindFocus(bool force)
        {
            return FindFocusResult.UNIMPLEMENTED;
        }

        public void EnableInteraction()
        {
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
        }

        /// <summary>
        /// A button or object belongs to this panel when its nearest CanvasGroup, on itself or a
        /// parent, is the panel's own; anything inside a nested group does not count.
        /// </summary>
        public bool HasButton(Button button)
        {
            CanvasGroup group = button.gameObject.GetComponentInParent<CanvasGroup>();
            return group != null && this.HasCanvasGroup(group);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup group = obj.GetComponentInParent<CanvasGroup>();
            return group != null && this.HasCanvasGroup(group);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return this.canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return this.transform;
        }

        /* !FocusStuff */
  } // class
}
