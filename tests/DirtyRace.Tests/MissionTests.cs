using System.Linq;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MissionTests
{
    static DialogBox Box => GameObject.Find("/UI/Dialogs").GetComponent<DialogManager>().dialogBox;

    static string Shown(string path) => GameObject.Find(path)?.GetComponent<Text>()?.text;

    /// <summary>Answers the dialog box with the focused answer, as the player's submit does.</summary>
    static void Answer(string expected)
    {
        RedlandTests.Frames(2);
        Assert.True(Box.gameObject.activeSelf);
        Assert.Equal(expected, Box.msgText.text);
        RedlandTests.Frames(2, "UISubmit");
    }

    static void Load(params string[] missionsDone)
    {
        I18n.Instance.SetLang(Language.AUS);
        RedlandTests.SaveProfile("Ruby", 100, missionsDone);
        RedlandTests.LoadOnProfileScreen();
    }

    [Fact]
    public void MotelMissionGoesFromTheMotelThroughSleepToTheGarageAndThenTheFirstRaceIsOffered()
    {
        try
        {
            Load("ArriveMission");
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Assert.Equal("MotelMission", MissionControl.Instance.MissionName);
            Answer("dialog.motel_intro.text".i18n());
            Assert.True(MissionControl.Instance.Mission.Accepted);
            Assert.Equal("Button_Sleep", FocusManager.Instance.GetFocusedItem().name);
            Assert.False(GameObject.Find("/HomeUI/Button_Drive").GetComponent<Button>().interactable);

            RedlandTests.Frames(2, "UISubmit");
            RedlandTests.Frames(600);
            Assert.Equal(Mission.TaskState.DONE, MissionControl.Instance.Mission.GetSemaphoreValue("motel_slept"));
            Assert.Equal("Button_Drive", FocusManager.Instance.GetFocusedItem().name);
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(Mission.TaskState.DONE, MissionControl.Instance.Mission.GetSemaphoreValue("motel_left"));

            RedlandTests.Frames(2, "Menu");
            RedlandTests.Frames(2, "UISubmit");
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Answer("dialog.motel_finish.text".i18n());
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["MotelMission"].lastResult);
            Assert.Equal("mission.info.success".i18n(), Shown("/MissionInfo/Result"));

            RedlandTests.Frames(2, "UICancel");
            RedlandTests.Frames(30);
            Assert.Equal("FirstRaceMission", MissionControl.Instance.MissionName);
            Assert.Equal(1, MissionControl.Instance.completedMissions["MotelMission"].successes);
            Assert.False(MissionControl.Instance.IsTutorialsCompleted());
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}
