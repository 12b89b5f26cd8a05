/*
 * Runs the main phase of a dealer mission. When the game switches to driving, it places a delivery
 * spot. When that spot is reached, it judges the car, and once the delivery dialog completes it
 * awards dealer points. Help checks the mission's problem flags in a fixed priority and voices the
 * first one that applies, so the player fixes issues one at a time. OnEvent and OnExit share the
 * deliveryPlace field: OnEvent creates, shows and hides it, and OnExit hands it to
 * GameObject.Destroy when the state ends.
 */
using UnityEngine;
using System;

namespace JALVIVIK.DirtyRace
{
    public class DealerMissionMain : MissionState
    {

        /// <summary>
        /// Created on the first switch to DRIVE and reused on later switches; null until then.
        /// </summary>
        private DeliveryPlace deliveryPlace;


        public DealerMissionMain(Mission mission, int id) : base(mission, id)
        {

        }

        public override bool OnEnter(GameController.Mode mode)
        {
            return true;
        }

        public override void OnUpdate(GameController.Mode mode)
        {
        }

        public override void OnExit(GameController.Mode mode)
        {
            base.OnExit(mode);

            // Only set if the player switched to driving at least once during this state.
            if (deliveryPlace != null)
            {
                GameObject.Destroy(deliveryPlace);
            }

        }



        public override bool HasHelp()
        {
            return true;
        }

        /// <summary>
        /// Each check returns right after its dialog, so only the first unmet condition is voiced.
        /// The final deliver_car dialog appears only when no check fires.
        /// </summary>
        public override void Help()
        {
            // A direct cast throws on a mission of another type, so the null check below only
            // covers a null mission.
            DealerMission m = (DealerMission)mission;
            if (m == null)
                return;

            if (string.IsNullOrEmpty(mission.missionCar))
            {
                mission.Dialog("mission.help.markmissioncar".i18n(), false, 0, "charlie");
                return;
            }

            // A Race-kind mission first needs enough racing points. For example, 10 requested with
            // 7 collected shows this hint.
            if (m.kind == DealerMission.Kind.Race && m.requestedRacePoints > m.racingPoints)
            {
                mission.Dialog("mission.help.collectracepoints".i18n(), false, 0, "charlie");
                return;
            }

            // Refreshes the problem flags read below. It is called without the true argument
            // passed at delivery time.
            m.ValidateCar();

            if (m.safetyProblem)
            {
                mission.Dialog("mission.help.safety_issue".i18n(), false, 0, "charlie");
                return;
            }

            if (m.genericProblem)
            {
                mission.Dialog("mission.help.generic_issue".i18n(), false, 0, "charlie");
                return;
            }
            // Paint is skipped for Worker missions, and the origin message only applies to
            // Original ones. For other kinds, an originProblem falls through to the part-brand
            // message further down.
            if (m.kind != DealerMission.Kind.Worker && m.paintProblem)
            {
                mission.Dialog("mission.help.paint_issue".i18n(), false, 0, "charlie");
                return;
            }
            if (m.kind == DealerMission.Kind.Original && m.originProblem)
            {
                mission.Dialog("mission.help.origin_issue".i18n(), false, 0, "charlie");
                return;
            }
            if (m.missingpartProblem)
            {
                mission.Dialog("mission.help.missingpart_issue".i18n(), false, 0, "charlie");
                return;
            }
            if (m.originProblem)
            {
                mission.Dialog("mission.help.partbrand_issue".i18n(), false, 0, "charlie");
                return;
            }
            if (m.oilProblem)
            {
                mission.Dialog("mission.help.oil_issue".i18n(), false, 0, "charlie");
                return;
            }
            if (m.coolantProblem)
            {
                mission.Dialog("mission.help.coolant_issue".i18n(), false, 0, "charlie");
                return;
            }
            if (m.filterProblem)
            {
                mission.Dialog("mission.help.filter_issue".i18n(), false, 0, "charlie");
                return;
            }
            if (m.wrongtireProblem)
            {
                mission.Dialog("mission.help.tire_type_issue".i18n(), false, 0, "charlie");
                return;
            }
            if (m.fuelProblem)
            {
                mission.Dialog("mission.help.fuel_issue".i18n(), false, 0, "charlie");
                return;
            }
            mission.Dialog("deliver_car", true, 0, "charlie");
        }

        /// <summary>
        /// GAME and UI events are checked independently on the same type, with exact string matches
        /// on the event names.
        /// </summary>
        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.GAME)
            {
                if (eventName == "ChangeGameMode")
                {
                    // Entering DRIVE shows the delivery spot; any other mode hides it.
                    if (data == "DRIVE")
                    {
                        if (deliveryPlace == null)
                        {
                            GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/DeliveryPlace"));
                            // Parenting under the mission object ties the spot to the mission's
                            // hierarchy.
                            go.transform.SetParent(mission.gameObject.transform);
                            deliveryPlace = go.GetComponent<DeliveryPlace>();
                        }

                        if (deliveryPlace)
                        {
                            // Init can itself deactivate the spot when the active scene does not
                            // hold the delivery place.
                            deliveryPlace.Init(mission.deliverPoi, mission.client);
                        }
                    }
                    else
                    {
                        if (deliveryPlace)
                        {
                            deliveryPlace.gameObject.SetActive(false);
                        }
                    }
                }

                if (eventName == "DeliveryPlaceReached")
                {
                    DealerMission m = (DealerMission)mission;
                    if (m == null)
                        return;

                    // Passing true runs the delivery-time validation, and its result picks the
                    // client's accept or reject dialog.
                    if (m.ValidateCar(true)) {
                        mission.Dialog("missioncar_delivered_accepted", true, 0, m.client);
                    }
                    else
                    {
                        mission.Dialog("missioncar_delivered_rejected", true, 0, m.client);
                    }
                }
            }

            if (type == GameEventType.UI)
            {
                // Marks the delivery semaphore, completes this state and credits points by grade.
                if (eventName == "missioncar_delivery_done")
                {
                    mission.SetSemaphoreValue("missioncar_delivered", Mission.TaskState.DONE);
                    isComplete = true;
                    DealerMission m = (DealerMission)this.mission;

                    int points = 0;
                    // A grade not listed adds 0. For example, a Medium grade adds 8 to
                    // DealerPoints.
                    switch (m.grade) {
                        case DealerMission.Grade.Low:
                            points = 5;
                            break;
                        case DealerMission.Grade.Medium:
                            points = 8; 
                            break;
                        case DealerMission.Grade.Normal:
                            points = 12; 
                            break;
                    }
                    player.DealerPoints += points;
                    // Sends the game back to the garage after the payout.
                    GM.Instance.Event(GameEventType.GAME, "Garage");
                    return;
                }
                if (eventName == "missioncar_delivery_failed")
                {
                    // A failed delivery hands control of the car back to the player.
                    GM.Instance.Player.AI = JALVIVIK.Vehicle.AIMode.Player;
                    return;
                }
                if (eventName == "remove_component")
                {
                    // Only parts removed from the mission car count.
                    if (player.car != null && player.car.Name == mission.missionCar)
                    {

                        DealerMission m = (DealerMission)mission;

                        // data is comma-separated with the part index first; that index is
                        // resolved to a part, and its Id is charged as a penalty.
                        string[] args = data.Split(new[] { ',' });
                        JALVIVIK.Vehicle.VComp part = JALVIVIK.Vehicle.VFactory.Instance.GetPart(int.Parse(args[0]));
                        if (m != null)
                        {
                            m.ApplyPenaltyPoint(part.Id);
                        }
                    }
                }
            }

        }

    }
}
