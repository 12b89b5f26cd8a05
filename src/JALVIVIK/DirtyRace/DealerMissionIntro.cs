/*
 * Sets up a dealer mission when its intro state is entered and handles the player's answer.
 * OnEnter picks a client, then the brand or racing points that the mission kind needs. It sets a
 * payout based on a newspaper ad price and opens an accept/skip dialog. OnEvent accepts the
 * mission and, if the mission supplies a car, makes that car the player's active car in the
 * garage. Cancelling finishes the mission as cancelled.
 */
using System;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    // mission start
    public class DealerMissionIntro : MissionState
    {
        // constructor
        public DealerMissionIntro(Mission mission, int id)
            : base(mission, id)
        {
        }

        // call at the enter of state
        // return false if you want to exit immediatelly
        public override bool OnEnter(GameController.Mode mode)
        {
            DealerMission m = (DealerMission)mission;
            // set up
            m.client = GM.Instance.GetDriverNames(1, Race.Skill.ALL)[0];

            float price = 0f;
            if (m.kind == DealerMission.Kind.Family || m.kind == DealerMission.Kind.Original)
            {
                m.requestedBrand = m.GetBrand();
                GM.Instance.Newspaper.Randomize();
                // Family and Original use the price of the requested brand's base ad, read after
                // Randomize. Low and Medium grades scale it by 0.6 and 0.8 respectively.
                price = (GM.Instance.Newspaper.Get(m.baseAds[m.requestedBrand])).price;
                if (m.grade != DealerMission.Grade.Normal)
                {
                    price *= (0.4f + (((int)m.grade) + 1) * 0.2f);
                }
            }
            else if (m.kind == DealerMission.Kind.Race)
            {
                int gradeIndex = (int)m.grade;
                // Integer Random.Range excludes its maximum, so Low asks for 2 to 5 points, Medium
                // 4 to 11 and Normal 10 to 24.
                m.requestedRacePoints = UnityEngine.Random.Range(m.racingPointRange[gradeIndex, 0], m.racingPointRange[gradeIndex, 1]);
                price = (GM.Instance.Newspaper.Get(m.baseAds["Panania"])).price;
                // Race uses the Panania ad price times 1.6, then scales it by 0.4 for Low and 0.6
                // for Medium.
                price *= 1.6f;
                if (m.grade != DealerMission.Grade.Normal)
                {
                    price *= (0.2f + (((int)m.grade) + 1) * 0.2f);
                }
            }
            else if (m.kind == DealerMission.Kind.Worker)
            {
                price = (GM.Instance.Newspaper.Get(m.baseAds["Wanja_UTE"])).price;
                if (m.grade != DealerMission.Grade.Normal)
                {
                    price *= (0.4f + (((int)m.grade) + 1) * 0.2f);
                }

            }
            // The payout is the price times a random 1.1 to 1.25 and payoutFactor, then truncated
            // to hundreds. A product of 2345 becomes 23 after the division and then 2300.
            m.finishMoney = (int)((float)(price * UnityEngine.Random.Range(1.1f, 1.25f)) * Mission.payoutFactor / 100) * 100;
            m.deliverPoi = m.GetPoi();
            string msg = String.Format("mission.{0}.intro", mission.GetTemplateKey()).i18n();
            msg = msg.Replace("[price]", m.GetPrize(withCurrency: false));
            msg = msg.Replace("[brand]", m.requestedBrand);
            // accept button
            mission.Dialog(msg, "mission.intro.accept", "mission_start", "mission.intro.skip", "mission_cancel", speeker: mission.client);
            return true;
        }

        // OnEvent hanlder
        public override void OnEvent(GameEventType type, string eventName, string data)
        {

            if (type == GameEventType.UI)
            {
                if (eventName == "DialogClear" || eventName == "mission_start")
                {
                    // Clearing the dialog counts as accepting the mission.
                    isComplete = true;
                    mission.Accept();
                    DealerMission m = (DealerMission)mission;
                    if (!String.IsNullOrEmpty(m.car))
                    {
                        Driver p = GM.Instance.Player;
                        if (p != null && p.car != null)
                        {
                            // The current car is first parked elsewhere, so the mission car can
                            // become the active car and be moved into the garage.
                            ParkingManager.Instance.MoveCarToNextFreeParkingPlace(p.car.name);
                        }
                        p.SetActiveCar(m.car, false);
                        GM.Instance.Event(GameEventType.CAR, "Changed", "");
                        ParkingManager.Instance.MoveCarToGarage(m.car);
                        // changed to a garage
                        m.missionCar = m.car;
                        JALVIVIK.Vehicle.Stats stats = (JALVIVIK.Vehicle.Stats)p.car.Get("Stats", "Root");
                        if (stats != null)
                        {
                            // The mission car's number plate is kept from its Stats part.
                            m.activeCarLicense = stats.NumberPlate; 
                        }
                    }
                    else
                    {
                        // Without a supplied car, missionCar is null, so ValidateCar fails for as
                        // long as it stays unset.
                        m.missionCar = null;
                    }
                }
                else if (eventName == "DialogClear" || eventName == "mission_cancel")
                {
                    isComplete = true;
                    mission.Finish(true);
                }
            }
        }
    }
}
