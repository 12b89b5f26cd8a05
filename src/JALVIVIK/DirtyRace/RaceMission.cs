using System;
using System.Collections.Generic;
using UnityEngine;
using static JALVIVIK.DirtyRace.I18nExtension;

namespace JALVIVIK.DirtyRace
{
    public class RaceMission : Mission
    {
        public enum Kind { Quicky, Challenge, TeamChallenge, Sponsored, Events, GrandTour};
        public Kind kind;                                                   // what kind of mission
        public string car;                                                  // which model
        public string race;                                                 // which race
        private string trackID;                                             // which track
        private string key;                                                 // combi of state ID and track. e.g.  PLAYERNAME.cologne.6
        private string positionKey;                                        // position key to bestresult; e.g. event.cologne_6.position

        private enum State { Intro = 0, Main = 1, Finish = 2 };

        protected override void Start()                                         // init state machine for mission
        {
            base.Start();
            SetKeys();
            if (MissionControl.Instance.completedMissions.ContainsKey(this.name))                           // reset potentially stored race result; prevents unwanted success completion
            {
                MissionControl.Instance.completedMissions[this.name].lastResult = Mission.Result.UNFINISHED;
                ResetResult ();
            }
            string carType = I18nExtension.i18n( string.Format("mission.{0}.cartype", this.name) );
            switch (carType)                                                    // The car type for the needed (opponent) cars that need to be instanciated
            {
                case "race":        this.carTypeForEvent = Driver.CarType.RACE; break;
                case "offroad":     this.carTypeForEvent = Driver.CarType.OFFROAD; break;
                case "drag":        this.carTypeForEvent = Driver.CarType.DRAG; break;
            }
           
            if (opponents == null )                                                                 // get random drivers, who are not predefined
            {               
                opponents = RaceManager.Instance.GetOpponent(null, this);                           // no predefined drivers -> get random cars
            }
            if (opponents.Length == 0 && (kind == Kind.Challenge || kind == Kind.TeamChallenge))   // no rival left whose car the player has not won
            {
                this.Finish(true);
                return;
            }
            string drivernames = "";
            foreach (Driver d in opponents)
                drivernames += " "+d.Name;

            SetGarageButtons(true);
            if (this.IsMissionComplete() == TaskState.DONE)                  // fool ensurance - if a reset didn't work, the player already finished the race. We can cancel the mission right away.
            {
                this.Finish();
                return;
            }
            states.Clear();                                                                             // normal state machine beginning
            states.Add(new RaceMissionIntro(this, (int)State.Intro));
            states.Add(new RaceMissionMain(this, (int)State.Main));
            states.Add(new RaceMissionFinish(this, (int)State.Finish));
        }

        public override bool Finish(bool cancel=false)
        {
            bool isFinished = base.Finish(cancel);
            mc.Init(true);
            mc.InitMission();
            return isFinished;
        }
        private void SetKeys()                                                  // internal key can be derived from current race
        {
            int idx = race.IndexOf ('_');                                       // just check everything after the first _
            this.trackID = race.Substring(0,idx);
            string raceID =race.Substring ( idx + 1);                          // get the complete race ID (mainly used for state machines)
            this.key = string.Format("{0}.{1}.{2}",this.player.Name,this.trackID,raceID);
            this.positionKey = String.Format("event.{0}.position",this.race);
        }

        private void ResetResult ()
        {
            if (String.IsNullOrEmpty(this.key))
                SetKeys ();
            if (Profile.Instance.bestResults.ContainsKey(this.key))
            {
                RaceResult rr = Profile.Instance.bestResults [this.key]; 
                rr.position = 0;   // reset the last position, if there is one
                Profile.Instance.bestResults [this.key] = rr;
            }
        }

        public override TaskState IsMissionComplete()                        // Team Challenge needs a victory to be complete. Can be improved by having a setting function, but at first let's see whether it works at all this way.
        {
            if (string.IsNullOrEmpty(this.key) || string.IsNullOrEmpty(this.positionKey))
                SetKeys();
            int pos = 1;                                                 // No position -> attack victory is default         
            if (I18n.Instance.ContainsKey(this.positionKey))
                pos = int.Parse(I18nExtension.i18n(this.positionKey));
            if ( JALVIVIK.DirtyRace.Profile.Instance.bestResults.ContainsKey(this.key ))
            {
                JALVIVIK.DirtyRace.RaceResult res = JALVIVIK.DirtyRace.Profile.Instance.bestResults[this.key];
                if ( (res.position > 0) && (res.position <= pos))
                {
                    if (this.kind == Kind.Challenge)
                    {
                        this.player.DeleteCar ( this.missionCar);
                    }
                    return TaskState.DONE;

                }
                else if ((this.kind == Kind.TeamChallenge)  && (res.position > 1)) // e Team Challenge didn't succeed? -> don't give you the new car
                {
                    if (this.player.HasCar(this.missionCar))                        // check for security reasons, whether the car exists
                        this.player.DeleteCar(this.missionCar);
                    return TaskState.FAILED;
                }
            }
            return TaskState.UNFINISHED;
        }

        public override bool AllowToSell ( JALVIVIK.Vehicle.CarLogic car,bool dialog=false )      // can we sell the mission relevant car? We shall not.
        {
            if ( (! String.IsNullOrEmpty(this.missionCar)) && (car.Model == this.missionCar) )
                return false;
            return true;
        }

        public override string GetRaceEvent()                                               // get the according event ID
        {
            return this.race;
        }

        public override string GetMapPlace()                                                // get the place of the race event. This is needed for the car selection process
        {
            return this.trackID;
        }

        public override Task[] GetTasklist()
        {

            List<Task> tasks = new List<Task>();
            Task task;
            if ( string.IsNullOrEmpty( this.car ))                                              // if the player has no mission car
            {
                task = new Task(I18nExtension.i18n("mission.task.buycar"), string.IsNullOrEmpty(this.missionCar) ? TaskState.UNFINISHED : TaskState.DONE);
                tasks.Add(task);
            }
            bool missionComplete = this.IsMissionComplete() == TaskState.DONE;          // see whether the victory has already achieved
            TaskState ts = TaskState.UNFINISHED;
            if ((missionComplete  ))
                ts = TaskState.DONE;
            else if (this.stateId == (int)RaceMission.State.Finish)
                ts = TaskState.FAILED;
            task = new Task(I18nExtension.i18n("mission.task.winrace"), ts );
            tasks.Add(task);
            return tasks.ToArray();
        }

        public override string GetDescription()
        {
            string text = base.GetDescription();

            string trackname = I18nExtension.i18n( string.Format("race.{0}.name",this.GetMapPlace()) );

            if (this.kind == Kind.Challenge)
                text = text.Replace("[npcname]", I18nExtension.i18n( String.Format( "drivers.{0}.name",this.client))) ;
            text = text.Replace("[track]", trackname);

            return text;
        }

        public override string GetTemplateKey()
        {
            switch (this.kind)
            {
                case Kind.Quicky:        return "Racer_Quicky";
                case Kind.Sponsored:    return "Racer_Sponsored";
                case Kind.Challenge:    return "Racer_Challenge";
                case Kind.TeamChallenge: return "Racer_TeamChallenge";
                case Kind.Events:       return "Racer_Events";
                case Kind.GrandTour:    return "Racer_GrandTour";
            }
            return "";
        }
    }

    public class RaceMissionFinish : MissionState
    {
        public RaceMissionFinish(Mission mission,int id) : base(mission,id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            this.isComplete = true;
            GM.Instance.Event(GameEventType.UI, "mission_updated", "", 1f);         // notify UI, that some task succeeded and disable map buttons
            mission.Finish();
            return true;
        }

    }

    public class RaceMissionIntro : MissionState
    {
        public RaceMissionIntro(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            RaceMission rm = (RaceMission)mission;
            string text = I18nExtension.i18n(string.Format("mission.{0}.intro", mission.GetTemplateKey()));

            string trackname = I18nExtension.i18n(string.Format("race.{0}.name", rm.GetMapPlace()));
            text = text.Replace("[track]", trackname);
            text = text.Replace("[price]", rm.GetPrize(false));

            mission.Dialog(text, "mission.intro.accept", "mission_start", "mission.intro.skip", "mission_cancel",0.0f,mission.client);
            return true;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {

            if (type == GameEventType.UI)
            {
                if (eventName == "DialogClear" || eventName == "mission_start")
                {
                    this.isComplete = true;
                    mission.Accept();
                    RaceMission rm = (RaceMission)mission;
                    if (!string.IsNullOrEmpty(rm.car))
                    {
                        Driver player = GM.Instance.Player;
                        if (player != null)
                            if (player.car != null)
                                ParkingManager.Instance.MoveCarToNextFreeParkingPlace(player.car.name, true);
                        player.SetActiveCar(rm.car);                // this switches to the mission car; sets parking spot too
                        GM.Instance.Event(GameEventType.CAR, "Changed");
                        ParkingManager.Instance.MoveCarToGarage(rm.car);
                        rm.missionCar = rm.car;                                         // save the starting car name

                        Vehicle.Stats s = (JALVIVIK.Vehicle.Stats)player.car.Get("Stats", "Root");            // get the original license for returning the car
                        if (s!= null)
                            rm.activeCarLicense = s.NumberPlate;
                    }
                    else
                        rm.missionCar = null;
                }
                else if (eventName == "mission_cancel")
                {
                    this.isComplete = true;
                    mission.Finish(true);
                }
            }
        }
    }

    public class RaceMissionMain : MissionState
    {
        public RaceMissionMain(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            return true;
        }

        public override void OnUpdate(GameController.Mode mode)
        {
        }

        public override bool HasHelp()
        {
            return true;
        }

        public override void Help()
        {
            if (string.IsNullOrEmpty(mission.missionCar))
                mission.Dialog(I18nExtension.i18n("mission.help.markmissioncar"),false);
            else
                mission.Dialog(I18nExtension.i18n(string.Format("mission.{0}.help",mission.GetTemplateKey())), false);
        }
    }
}
