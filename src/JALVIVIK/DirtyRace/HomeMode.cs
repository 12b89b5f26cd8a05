/*
 * Game mode for being at home: on start it clears dialog, enters every home whose id equals
 * homeID, starts mission control if the tutorials are not completed, and puts the player
 * controller into UI mode. On exit it exits the same matching homes.
 */
using System.Collections.Generic;
using UnityEngine;


namespace JALVIVIK.DirtyRace
{
    public class HomeMode : Game
    {
        [SerializeField, HideInInspector]
        public List<Home> homes = new List<Home>();
        public string homeID;

        public override void StartGame()
        {
            base.StartGame();
            GM.Instance.DialogClear(0);


            // Every home with a matching id is entered; if none matches, no home is entered and
            // the rest of the start still runs.
            foreach (Home home in homes)
            {
                if (home.id == homeID)
                {
                    home.Enter(player, gameCtrl);
                }
            }

            // Mission control is set up only while tutorials remain, with Init called before
            // InitMission.
            if (!MissionControl.Instance.IsTutorialsCompleted())
            {
                MissionControl.Instance.Init();
                MissionControl.Instance.InitMission();
            }

            GM.Instance.gameController.player.SetControllerMode(ControllerMode.UI);
        }

        public override void ExitGame()
        {
            base.ExitGame();
            foreach (Home home in homes)
            {
                if (home.id == homeID)
                {
                    home.Exit();
                }
            }
        }
    }
}
