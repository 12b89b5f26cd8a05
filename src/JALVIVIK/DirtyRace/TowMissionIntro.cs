/*
 * Entry state that builds a new tow job and offers it to the player in a dialog. It picks a tow
 * point and client, generates a GOOD preset car for the client's NPC, damages it on mechanic jobs,
 * spawns the marker and computes the payout. The dialog's accept and cancel events reach OnEvent,
 * which accepts or cancels the mission. With autoAccept set, all of that is skipped and the
 * mission is accepted at once.
 */
using UnityEngine;


namespace JALVIVIK.DirtyRace
{
    public class TowMissionIntro: MissionState
    {
        public TowMissionIntro(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            TowMission towMission = (TowMission)mission;

            if (!towMission.autoAccept)
            {
                towMission.towPoi = TowMission.GetTowPlace();
                towMission.client = TowMission.GetDriver();
                Driver towNPC = GM.Instance.GetDriver(Driver.CarType.RACE, towMission.client, false);

                // The car is always generated with the GOOD preset. If generation fails, the
                // mission is cancelled and OnEnter returns false.
                towMission.car = TowMission.CreateRandomCar(PresetCar.GOOD);
                if (towMission.car != null)
                {
                    JALVIVIK.Vehicle.Stats stats = towMission.car.Get("Stats", "Root") as JALVIVIK.Vehicle.Stats;
                    if (stats != null)
                    {
                        towMission.activeCarLicense = stats.NumberPlate;
                    }
                    // carValue is taken here, before CorruptCar runs.
                    towMission.carValue = towMission.car.SellPrice;
                }
                else
                {
                    mission.Finish(true);
                    return false;
                }
                // missionCar becomes the key for later car lookups, sell blocking and deletion.
                towMission.missionCar = towMission.car.Name;

                towNPC.AddCar(towMission.car, null, null);
                towMission.car.AiMode = JALVIVIK.Vehicle.AIMode.TowWait;
                towMission.car.Owner = towMission.client;
                towMission.car.isHookable = true;

                // On mechanic jobs, the fee adds the part loss from CorruptCar plus mechanicFee,
                // and corruptedCarValue records the damaged price.
                float additionalFee = 0;
                if (towMission.mechanic)
                {
                    additionalFee = TowMission.CorruptCar(towMission.car) + TowMission.mechanicFee;
                    towMission.corruptedCarValue = towMission.car.SellPrice;
                }

                // Named "TowPlace" so Restore and Finish can find it by name. The car's saved pose
                // comes from the marker's car anchor before the car is moved there.
                GameObject towPlaceGameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/TowPlace"));
                towPlaceGameObject.transform.SetParent(towMission.transform);
                towPlaceGameObject.name = "TowPlace";
                towMission.towPlace = towPlaceGameObject.GetComponent<TowPlace>();
                towMission.towPlace.Init(towMission.towPoi, towNPC, towMission.missionCar);
                towMission.carPosition = towMission.towPlace.carposition.position;
                towMission.carRotation = towMission.towPlace.carposition.rotation;
                towMission.RepositionCar();
        		// Prevent unnecessary dialog repeat
                towMission.towPlace.activatorCollider.SetActive(false);

		        // Distance from the garage to the marker, divided by 1000. For 2500 units that
		        // gives 2.5, so the fee is (additionalFee + 300 + 75) times payoutFactor,
		        // truncated to int.
		        float distance = Vector3.Magnitude(GM.Instance.gameController.garageMode.transform.transform.position - towMission.towPlace.transform.position) / 1000f;
        		towMission.finishMoney = (int)((additionalFee + TowMission.towFee + TowMission.towDistanceFee * distance) * Mission.payoutFactor);

                string intro = string.Format("mission.{0}.intro", mission.GetTemplateKey()).i18n();
                if (intro.Contains("[price]"))
                {
                    intro = intro.Replace("[price]", towMission.GetPrize(false));
                }

                mission.Dialog(intro, "mission.intro.accept", "mission_start", "mission.intro.skip", "mission_cancel", 0, "charlie");
            }
            else
            {
                isComplete = true;
                towMission.Accept();
            }
            return true;
        }

        /// <summary>
        /// A cleared dialog is treated like accepting. Cancelling finishes the mission as cancelled
        /// and removes the generated car.
        /// </summary>
        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI)
            {
                if (eventName == "DialogClear" || eventName == "mission_start")
                {
                    isComplete = true;
                    mission.Accept();
                }
                else if (eventName == "mission_cancel")
                {
                    mission.Finish(true);
                    TowMission towMission = (TowMission)mission;
                    if (towMission != null && towMission.car != null)
                    {
                        GM.Instance.RemoveCar(towMission.car.name);
                    }
                }
            }
        }
    }
}
