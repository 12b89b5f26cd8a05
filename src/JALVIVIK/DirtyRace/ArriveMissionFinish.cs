/*
 * Final mission state: on entry it stops the race and opens the "arrive_finish" dialog. When the
 * UI later raises "mission_end", it removes the race, puts the player on foot, sets the starting
 * cash for the game mode, re-enables saving, finishes the mission and switches the game to home
 * mode.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ArriveMissionFinish : MissionState
    {
        public ArriveMissionFinish(Mission mission, int id) : base(mission, id)
        {}

        public override bool OnEnter(GameController.Mode mode)
        {
            var mission = (ArriveMission) this.mission;
            GM.Instance.Event(GameEventType.RACE, "Stop");
            this.mission.Dialog("arrive_finish", true, 0f, "charlie");
            return true;
        }

        public override bool HasHelp()
        {
            return false;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI && eventName == "mission_end")
            {
                RaceManager.Instance.RemoveRace();
                
                player.GetOutCar();
                player.controller.SetState(PlayerController.State.WALK);

                // Starting cash is 100000 on EASY, 10000 on MEDIUM and 100 on HARD; any other mode
                // keeps the default of 100.
                float balance = 100f;
                // Determine player's starting with cash
                switch (Profile.Instance.GameMode)
                {
                    case GameModes.EASY: balance = 100000f; break;
                    case GameModes.MEDIUM: balance = 10000f; break;
                    case GameModes.HARD: balance = 100f; break;
                }
                
                // Saving, which ArriveMission.Start turned off, is turned back on before the new
                // balance is set and the mission is finished.
                Profile.Instance.EnableSave = true;
                player.Balance = balance;
                
                // The state is marked complete before mission.Finish runs.
                isComplete = true;
                mission.Finish(false);

                AudioManager.Instance.StopMusic();
                GM.Instance.Event(GameEventType.GAME, "HomeMode");
            }
        }
    }
}
