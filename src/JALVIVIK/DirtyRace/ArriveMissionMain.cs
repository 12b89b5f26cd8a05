/*
 * Main narration state of the arrival mission, driven entirely by UI events. Each named event
 * shows a localized subtitle and plays a voice clip. "finish" records the motel semaphore as DONE
 * and completes the state. "drive_cam" and "cutscene_cam" switch between a driving camera and a
 * named cutscene camera. While the state is active, OnEnter lowers the SFX and menu music volumes,
 * and OnExit restores the values it saved.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ArriveMissionMain : MissionState
    {
        private Transform lookTarget;
        /// <summary>
        /// Volumes read in OnEnter and written back in OnExit. If OnExit ran without a prior
        /// OnEnter, these would still be 0 and both volumes would be set to 0.
        /// </summary>
        private float defaultSFXVolume;
        private float defaultMusicVolume;
        
        public ArriveMissionMain(Mission mission, int id) : base(mission, id)
        {}

        public override bool OnEnter(GameController.Mode mode)
        {
            // The current values must be captured before they are overwritten below, or OnExit
            // could not restore them.
            defaultSFXVolume = AudioManager.Instance.SFXVolume;
            defaultMusicVolume = AudioManager.Instance.MenuMusicVolume;
            // These are absolute levels, not scaled from the saved ones: SFX becomes 0.25 and menu
            // music 0.1, whatever they were before.
            AudioManager.Instance.SFXVolume = 0.25f;
            AudioManager.Instance.MenuMusicVolume = 0.1f;

            return true;
        }

        public override void OnExit(GameController.Mode mode)
        {
            // The base exit runs first, then the saved volumes are put back.
            base.OnExit(mode);
            
            AudioManager.Instance.SFXVolume = defaultSFXVolume;
            AudioManager.Instance.MenuMusicVolume = defaultMusicVolume;
        }

        public override bool HasHelp()
        {
            return false;
        }

        private void Update()
        {
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            // Events that are not UI events are ignored, and UI event names that match no case
            // fall through the switch with no effect.
            if (type == GameEventType.UI)
            {
                var mission = (ArriveMission) this.mission;

                switch (eventName)
                {
                    // Welcome
                    case "welcome":
                        // Each narration case shows its subtitle for 6 s and plays one clip.
                        mission.Subtitle("mission.ArriveMission.welcome", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.welcome", 8f);
                        break;
                    // Intro1
                    case "intro1":
                        mission.Subtitle("mission.ArriveMission.intro1", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro1", 9f);
                        break;
                    // Intro2
                    case "intro2":
                        mission.Subtitle("mission.ArriveMission.intro2", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro2", 9f);
                        break;
                    //Intro3
                    case "intro3":
                        mission.Subtitle("mission.ArriveMission.intro3", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro3", 9f);
                        break;
                    //Revhead1
                    case "revhead1":
                        // From here on the clip names no longer match the event names: revhead1
                        // plays intro4, and each later case plays the next number, up to intro17
                        // for "motel".
                        mission.Subtitle("mission.ArriveMission.revhead1", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro4", 9f);
                        break;
                    //Revhead2
                    case "revhead2":
                        mission.Subtitle("mission.ArriveMission.revhead2", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro5", 9f);
                        break;
                    //Mozzie1
                    case "mozzie1":
                        mission.Subtitle("mission.ArriveMission.mozzie1", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro6", 9f);
                        break;
                    //Mozzie2
                    case "mozzie2":
                        mission.Subtitle("mission.ArriveMission.mozzie2", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro7", 9f);
                        break;
                    //TowPlace
                    case "towplace":
                        mission.Subtitle("mission.ArriveMission.towplace", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro8", 9f);
                        break;
                    //Noordu1
                    case "noordu1":
                        mission.Subtitle("mission.ArriveMission.noordu1", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro9", 9f);
                        break;
                    //Noordu2
                    case "noordu2":
                        mission.Subtitle("mission.ArriveMission.noordu2", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro10", 9f);
                        break;
                    //Noordu3
                    case "noordu3":
                        mission.Subtitle("mission.ArriveMission.noordu3", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro11", 9f);
                        break;
                    //Backyard1
                    case "backyard1":
                        mission.Subtitle("mission.ArriveMission.backyard1", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro12", 9f);
                        break;
                    //Backyard2
                    case "backyard2":
                        mission.Subtitle("mission.ArriveMission.backyard2", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro13", 9f);
                        break;
                    //Backyard3
                    case "backyard3":
                        mission.Subtitle("mission.ArriveMission.backyard3", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro14", 9f);
                        break;
                    //Garage
                    case "garage":
                        mission.Subtitle("mission.ArriveMission.garage", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro15", 9f);
                        break;
                    //Street
                    case "street":
                        mission.Subtitle("mission.ArriveMission.street", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro16", 9f);
                        break;
                    //Motel
                    case "motel":
                        mission.Subtitle("mission.ArriveMission.motel", 6f);
                        AudioManager.Instance.PlaySound("sfx.arrive_mission.intro17", 8f);
                        break;
                    
                    case "finish":
                        // Once this is DONE, ArriveMission.IsMissionComplete reports DONE, so a
                        // later ArriveMission.Start finishes at once instead of replaying the
                        // states.
                        mission.SetSemaphoreValue("motel_reached", Mission.TaskState.DONE);
                        isComplete = true;
                        break;
                    
                    //Drive to Parking
                    case "drive_cam":

                        // The driving camera is only set up when there is a player with a taxi;
                        // otherwise the event does nothing.
                        if (GM.Instance.Player != null && GM.Instance.Player.taxi != null)
                        {
                            CameraManager.Instance.Init("Race", CameraManager.CMMode.Drive, GM.Instance.Player.taxi);
                            CameraManager.Instance.SetCamera("External", false);
                            GM.Instance.Player.taxi.DashCanvas = false;
                        }

                        break;
                    case "cutscene_cam":
                        CameraManager.Instance.Init("CutScene",  CameraManager.CMMode.CutScene, GM.Instance.Player.taxi);
                        if (mission.cameras != null)
                        {
                            for (int i = 0; i < mission.cameras.childCount; i++)
                            {
                                Transform child = mission.cameras.transform.GetChild(i);
                                // Event data names the camera child to use. Every child is
                                // scanned, so the last match wins. If nothing matches, the
                                // cutscene mode is still set up but no controller is assigned
                                // here.
                                if (child.name == data)
                                {
                                    CutSceneCameraController cam = child.gameObject.GetComponent<CutSceneCameraController>();
                                    CameraManager.Instance.SetCutSceneCameraController(cam);
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
