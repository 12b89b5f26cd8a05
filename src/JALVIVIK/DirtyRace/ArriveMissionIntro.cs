/*
 * Opening mission state: it registers the long arrival street race and switches to a cutscene
 * camera that uses the "FlyAirport" child of the mission's camera set. It then raises delayed
 * events: a UI "mission_start" after 1 s, and two road-block disables after 2 s. Once
 * "mission_start" comes back through OnEvent, the mission is accepted, the race is started and
 * this state completes.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ArriveMissionIntro : MissionState
    {
        public ArriveMissionIntro(Mission mission, int id) : base(mission, id)
        {}

        public override bool HasHelp()
        {
            return false;
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            RaceManager.Instance.AddRace("streetrace_arrive_long", false, "accept_race");
            var mission = (ArriveMission) this.mission;
            
            CameraManager.Instance.Init("CutScene", CameraManager.CMMode.CutScene, GM.Instance.Player.taxi);
            if (mission.cameras != null)
            {
                // Every child is checked, so if several are named "FlyAirport", the last one found
                // is the controller that stays set.
                for (int i = 0; i < mission.cameras.childCount; i++)
                {
                    Transform child = mission.cameras.transform.GetChild(i);
                    if (child.name == "FlyAirport")
                    {
                        CutSceneCameraController cam = child.gameObject.GetComponent<CutSceneCameraController>();
                        CameraManager.Instance.SetCutSceneCameraController(cam);
                    }
                }
            }
            
            // This delayed "mission_start" is the event OnEvent below waits for before accepting
            // the mission.
            GM.Instance.Event(GameEventType.UI, "mission_start", "", 1f);
            GM.Instance.Event(GameEventType.GAME, "DisableRoadBlock", "MotelBlock", 2f);
            GM.Instance.Event(GameEventType.GAME, "DisableRoadBlock", "ParkingHouseBlock", 2f);
            return true;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI && eventName == "mission_start")
            {
                mission.Accept();
                GM.Instance.Event(GameEventType.RACE, "Start");
                isComplete = true;
            }
        }
    }
}
