/*
 * Runs a dealer delivery mission in which the player prepares a car to a standard set by the
 * mission kind and grade, then delivers it for a payout. Start creates the delivery semaphore and
 * builds the intro, main and finish states. If delivery is already marked done, Start finishes the
 * mission at once instead. ValidateCar first clears every problem flag. It then calls
 * SetMinimumLevels to choose thresholds from kind and grade, and CheckCar walks the car's parts
 * and sets flags against those thresholds. GetTasklist turns the flags into checklist entries. The
 * flags and thresholds are shared fields, so they always reflect whichever validation ran last.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using System.Globalization;

using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    // one Dealer mission
    public class DealerMission : Mission
    {
        // mission kind
        public Kind kind;
        // mission grade
        public Grade grade = Grade.Normal;
        // which brands to look for customer missions
        private string[] validFamilyCars = { "Buthanbang", "Wanja" };
        // which brands to use for Worker and Racer missions
        private string[] carBrands = { "Buthanbang", "Walea", "Wanja", "Narnoo", "Camira", "Jingu", "Panania", "Kanji", "Magura" };
        // which parts to validate
        private VComponent[] partsForValidate = { VComponent.Motor, VComponent.Carburetor, VComponent.Generator, VComponent.DriveBelt, VComponent.Ignition, VComponent.Sparks, VComponent.ExhaustManifold, VComponent.OilFilter, VComponent.Oil, VComponent.WaterPump, VComponent.Thermostat, VComponent.Steering, VComponent.SteeringWheel, VComponent.AntiRollBar, VComponent.AntiRollBar, VComponent.Suspension, VComponent.Suspension, VComponent.Suspension, VComponent.Suspension, VComponent.Hub, VComponent.Hub, VComponent.Hub, VComponent.Hub, VComponent.Rim, VComponent.Rim, VComponent.Rim, VComponent.Rim, VComponent.Brake, VComponent.Brake, VComponent.Brake, VComponent.Brake, VComponent.Tire, VComponent.Tire, VComponent.Tire, VComponent.Tire, VComponent.SwayBar, VComponent.SwayBar, VComponent.SwayBar, VComponent.SwayBar, VComponent.DifferentialBox, VComponent.HalfAxle, VComponent.HalfAxle, VComponent.DriveShaft, VComponent.Battery, VComponent.Radiator, VComponent.Fan, VComponent.Starter, VComponent.Water, VComponent.HeadLight, VComponent.HeadLight, VComponent.TailLight, VComponent.TailLight, VComponent.Fusebox, VComponent.Horn, VComponent.Fuel, VComponent.Dashboard, VComponent.ExhaustMidpipe, VComponent.Muffler };
        // parts excluded from originality checks
        private VComponent[] originalityExcludes = { VComponent.Clutch, VComponent.Stats, VComponent.Fusebox, VComponent.Horn, VComponent.Battery, VComponent.Thermostat, VComponent.WaterPump, VComponent.Oil, VComponent.Fuel, VComponent.Tire, VComponent.Rim };
        // dealerships to deliver the car to
        public Map.Places[] deliverPlaces = new Map.Places[0];
        // name of our car
        public string car;
        // racingpoints of the mission car
        public float racingPoints;
        // how many racingpoints should we have for each level
        [HideInInspector]
        public int[,] racingPointRange = { { 2, 6 }, { 4, 12 }, { 10, 25 } };
        // base classified adds names for each brand
        [HideInInspector]
        public Dictionary<string, string> baseAds = new Dictionary<string, string> { { "Wanja", "newspaper_wanja.Wanja_75_new" }, { "Buthanbang", "newspaper_buthanbang.Buthanbang_69_New" }, { "Walea", "newspaper_walea.Walea_75SL4_New" }, { "Narnoo", "newspaper_narnoo.Narnoo_New" }, { "Jingu", "newspaper_jingu.Jingu_57New1" }, { "Magura", "newspaper_magura.Magura_New" }, { "Panania", "newspaper_panania.Panania_New" }, { "Camira", "newspaper_camira.Camira_new" }, { "Kanji", "newspaper_kanji.Kanji_new" }, { "Wanja_UTE", "newspaper_wanja.Wanja_pickup_new" } };
        // penalty points calculated for workbench usage
        private Dictionary<VComponent, float> penaltyPoint = new Dictionary<VComponent, float> { { VComponent.Motor, 35f }, { VComponent.GearBox, 25f }, { VComponent.DifferentialBox, 20f }, { VComponent.Supercharger, 30f } };

        // set minimum levels to these parts
        // we set the levels by taking mission difficulty in account
        private VComp.Condition minSafety = VComp.Condition.NEW;
        /// <summary>
        /// These start at the strictest values and are overwritten by SetMinimumLevels on every
        /// ValidateCar call. GetTasklist also reads minSafety and minGeneric to show the required
        /// status in its task text.
        /// </summary>
        private VComp.Condition minGeneric = VComp.Condition.NEW;
        /// <summary>
        /// minPaint is compared with the worst value of one minus rust, dirt or wear across the
        /// body and rims. Worker grades never set it, and Worker missions skip the paint check
        /// entirely.
        /// </summary>
        private float minPaint = 1f;

        // states

        [HideInInspector]
        public bool oilProblem;
        [HideInInspector]
        public bool coolantProblem;
        [HideInInspector]
        public bool filterProblem;
        [HideInInspector]
        public bool originProblem;
        [HideInInspector]
        public bool racingpointProblem;
        [HideInInspector]
        public bool missingpartProblem;
        [HideInInspector]
        public bool wrongtireProblem;
        /// <summary>
        /// Only set when validating with customer false, since CheckCar skips the fuel check for
        /// customer validation.
        /// </summary>
        [HideInInspector]
        public bool fuelProblem;
        [HideInInspector]
        public bool safetyProblem;
        [HideInInspector]
        public bool genericProblem;
        [HideInInspector]
        public bool paintProblem;

        // mission kind enum
        public enum Kind
        {
            Family,
            Worker,
            Original,
            Race,
            /// <summary>
            /// SetMinimumLevels and isCarSuitable have no case for MultiOrder. It therefore keeps
            /// whatever thresholds were last set and accepts any car.
            /// </summary>
            MultiOrder
        }

        // mission grade enum
        public enum Grade
        {
            /// <summary>
            /// Grade is cast to int and used as an index. Low 0, Medium 1 and Normal 2 select rows
            /// of racingPointRange and scale prices in the intro state.
            /// </summary>
            Low,
            Medium,
            Normal
        }
        // mission state enum
        // fase machine states
        enum State
        {
            /// <summary>
            /// These values double as the state ids passed to the state constructors in Start.
            /// </summary>
            Intro,
            Main,
            Finish
        }

        protected override void Start()
        {
            base.Start();
            // A mission previously completed under this name is reset to UNFINISHED, so the new
            // run does not report the old result.
            if (MissionControl.Instance.completedMissions.ContainsKey(name))
            {
                MissionControl.Instance.completedMissions[name].lastResult = Mission.Result.UNFINISHED;
            }
            SetGarageButtons(true);
            // The delivery semaphore is only created when no semaphores exist, so existing
            // semaphore values are kept rather than reset.
            if (semaphores.Count == 0)
                semaphores.Add("missioncar_delivered", TaskState.UNFINISHED);
            // If the car is already delivered, the mission finishes immediately and no states are
            // built.
            if (IsMissionComplete() == TaskState.DONE)
            {
                Finish();
                return;
            }
            // states setup
            states.Clear();
            // State ids come from the State enum, so the list order matches ids 0, 1 and 2.
            states.Add(new DealerMissionIntro(this, (int)State.Intro));
            states.Add(new DealerMissionMain(this, (int)State.Main));
            states.Add(new DealerMissionFinish(this, (int)State.Finish));
        }

        public override bool Finish(bool cancel = false)
        {
            bool ret = base.Finish(cancel);
            // mc is initialised only after the base Finish has run, and the base result is
            // returned unchanged.
            mc.Init(true);
            mc.InitMission();
            return ret;
        }

        public override TaskState IsMissionComplete()
        {
            // Besides reporting status, this removes the mission car from the player once delivery
            // is done. Later calls skip the delete through the HasCar check.
            if (GetSemaphoreValue("missioncar_delivered") == TaskState.DONE)
            {
                if (player.HasCar(missionCar))
                {
                    player.DeleteCar(missionCar);
                }
                return TaskState.DONE;
            }
            return TaskState.UNFINISHED;
        }

        public override bool AllowToSell(JALVIVIK.Vehicle.CarLogic car, bool dialog = false)
        {
            // Only the car whose Model equals missionCar is blocked from sale. While no mission
            // car has been accepted, every car may be sold.
            if (!string.IsNullOrEmpty(missionCar) && car.Model == missionCar)
                return false;
            return true;
        }

        // check if our car meets requirements
        // customer = is car going to seller after delivery
        public bool ValidateCar(bool customer = false)
        {
            oilProblem = false;
            coolantProblem = false;
            filterProblem = false;
            originProblem = false;
            racingpointProblem = false;
            missingpartProblem = false;
            wrongtireProblem = false;
            fuelProblem = false;
            safetyProblem = false;
            genericProblem = false;
            paintProblem = false;
            // Without an accepted mission car, validation fails at once. The flags have already
            // been cleared, so no stale problem remains.
            if (string.IsNullOrEmpty(missionCar))
                return false;
            // set validators
            SetMinimumLevels();
            // check car
            CheckCar(customer);
            // are validations OK?
            bool result = !safetyProblem && !genericProblem && !paintProblem && !oilProblem && !missingpartProblem && !coolantProblem && !originProblem && !fuelProblem && !racingpointProblem && !wrongtireProblem;
            return result;
        }
        // check all the details for our car
        private void CheckCar(bool customer)
        {
            // our car
            JALVIVIK.Vehicle.CarLogic requestCar = GM.Instance.GetCar(missionCar, "");
            if (requestCar == null)
                return;
            // set up generic car level variables
            float paint = 1f;
            VComp.Condition condGeneric = VComp.Condition.NEW;
            VComp.Condition condSafety = VComp.Condition.NEW;
            // requiredParts is a copy with repeated entries, for example four Tire entries.
            // List.Remove deletes one occurrence per mounted part, so a car with three tires
            // leaves one Tire entry and is flagged as missing a part.
            var requiredParts = new List<VComponent>(partsForValidate);
            // AirFilter stays required unless a Supercharger is met later in the loop.
            requiredParts.Add(VComponent.AirFilter);
            // go through parts
            foreach (VComp comp in requestCar.parts)
            {
                // remove from list of required parts
                requiredParts.Remove(comp.Id);
                // check the originality
                if (kind == Kind.Original && Array.IndexOf(originalityExcludes, comp.Id) == -1)
                {
                    if (comp.Brand.ToString() != requestCar.carBrand)
                    {
                        originProblem = true;
                    }
                }
                // check the components
                VComp.Condition cond = VComp.Condition.NEW;
                switch (comp.Id)
                {
                    case VComponent.Stats:
                        // Racing points are read only for Race missions and rounded to a whole
                        // number, for example 11.6 becomes 12 and passes a request of 12. The
                        // value is stored for GetTasklist.
                        if (kind == Kind.Race)
                        {
                            JALVIVIK.Vehicle.Stats stat = (JALVIVIK.Vehicle.Stats)comp;
                            if (stat != null && kind == Kind.Race)
                            {
                                // check racing points

                                racingPoints = Mathf.RoundToInt(stat.RacePoints);
                                if (racingPoints < requestedRacePoints)
                                {
                                    racingpointProblem = true;
                                }
                            }
                        }
                        break;
                    case VComponent.Dashboard:
                        // Dashboard and ExhaustMidpipe count as incomplete while
                        // GetMountPoints(true) returns a non-empty array.
                        if (comp.GetMountPoints(true).Length != 0)
                        {
                            missingpartProblem = true;
                        }
                        break;
                    case VComponent.ExhaustMidpipe:
                        if (comp.GetMountPoints(true).Length != 0)
                        {
                            missingpartProblem = true;
                        }
                        break;
                    case VComponent.Supercharger:
                        // no air filter for supercharged vehicles because they use supercharger body to filter air
                        requiredParts.Remove(VComponent.AirFilter);
                        cond = comp.GetCondition();
                        if (cond < condGeneric)
                        {
                            condGeneric = cond;
                        }
                        break;
                    case VComponent.Brake:
                    case VComponent.Hub:
                    case VComponent.Steering:
                    case VComponent.Suspension:
                    case VComponent.HeadLight:
                    case VComponent.TailLight:
                    case VComponent.SwayBar:
                        // These parts feed the safety level, together with tires and rims. The
                        // safety level is the worst single condition among them.
                        cond = comp.GetCondition();
                        if (cond < condSafety)
                        {
                            condSafety = cond;
                        }
                        break;
                    case VComponent.Tire:
                        JALVIVIK.Vehicle.Tire tire = (JALVIVIK.Vehicle.Tire)comp;
                        if (tire != null)
                        {
                            // Non-race missions demand street tires, while race missions accept
                            // any tire type.
                            if (kind != Kind.Race)
                            {
                                if (tire.Type != JALVIVIK.Vehicle.Tire.TireType.street)
                                {
                                    wrongtireProblem = true;
                                }
                            }
                            cond = tire.GetCondition();
                            if (cond < condSafety)
                            {
                                condSafety = cond;
                            }
                        }
                        break;
                    case VComponent.Rim:
                        JALVIVIK.Vehicle.Rim rim = (JALVIVIK.Vehicle.Rim)comp;
                        if (rim != null)
                        {
                            cond = rim.GetCondition();
                            if (cond < condSafety)
                            {
                                condSafety = cond;
                            }
                            // Rim rust and dirt lower the paint score, for example a rim with 0.3
                            // rust gives 0.7.
                            if ((1f - rim.Rust) < paint)
                            {
                                paint = (1f - rim.Rust);
                            }
                            if ((1f - rim.Dirt) < paint)
                            {
                                paint = (1f - rim.Dirt);
                            }
                        }
                        break;
                    case VComponent.Body:
                        JALVIVIK.Vehicle.Body body = (JALVIVIK.Vehicle.Body)comp;
                        if (body != null)
                        {
                            // The body and the trim parts below compare their own condition
                            // directly against minGeneric and set paintProblem, not
                            // genericProblem. The body also feeds its rust, dirt and wear into the
                            // paint score.
                            cond = body.GetCondition();
                            if (cond < minGeneric)
                            {
                                paintProblem = true;
                            }
                            if ((1f - body.Rust) < paint)
                            {
                                paint = (1f - body.Rust);
                            }
                            if ((1f - body.Dirt) < paint)
                            {
                                paint = (1f - body.Dirt);
                            }
                            if ((1f - body.Wear) < paint)
                            {
                                paint = (1f - body.Wear);
                            }
                        }
                        break;
                    case VComponent.Bumper:
                        JALVIVIK.Vehicle.Bumper bump = (JALVIVIK.Vehicle.Bumper)comp;
                        if (bump != null)
                        {
                            cond = bump.GetCondition();
                            if (cond < minGeneric)
                            {
                                paintProblem = true;
                            }
                        }
                        break;
                    case VComponent.Window:
                        JALVIVIK.Vehicle.Window window = (JALVIVIK.Vehicle.Window)comp;
                        if (window != null)
                        {
                            cond = window.GetCondition();
                            if (cond < minGeneric)
                            {
                                paintProblem = true;
                            }
                        }
                        break;
                    case VComponent.Mirror:
                        JALVIVIK.Vehicle.Mirror mirror = (JALVIVIK.Vehicle.Mirror)comp;
                        if (mirror != null)
                        {
                            cond = mirror.GetCondition();
                            if (cond < minGeneric)
                            {
                                paintProblem = true;
                            }
                        }
                        break;
                    case VComponent.Numberplate:
                        JALVIVIK.Vehicle.Numberplate nplate = (JALVIVIK.Vehicle.Numberplate)comp;
                        if (nplate != null)
                        {
                            cond = nplate.GetCondition();
                            if (cond < minGeneric)
                            {
                                paintProblem = true;
                            }
                        }
                        break;
                    case VComponent.AirFilter:
                    case VComponent.OilFilter:
                        cond = comp.GetCondition();
                        // Filters need GOOD condition for Original and Race missions and USED for
                        // the other kinds.
                        if (cond < ((kind == Kind.Original || kind == Kind.Race) ? VComp.Condition.GOOD : VComp.Condition.USED))
                        {
                            filterProblem = true;
                        }
                        break;
                    case VComponent.Oil:
                        JALVIVIK.Vehicle.Oil oil = (JALVIVIK.Vehicle.Oil)comp;
                        // Oil must be at least USED and filled to 95% of capacity. With a capacity
                        // of 4.0, an amount of 3.8 passes and 3.7 fails.
                        if (oil == null || oil.GetCondition() < VComp.Condition.USED || oil.Amount < (oil.MaxAmount * 0.95f))
                            oilProblem = true;
                        break;
                    case VComponent.Water:
                        JALVIVIK.Vehicle.Water water = (JALVIVIK.Vehicle.Water)comp;
                        // Coolant needs at least 97% of maxAmount; its condition is not checked.
                        if (water == null || water.Amount < (water.maxAmount * 0.97f))
                            coolantProblem = true;
                        break;
                    case VComponent.Fuel:
                        JALVIVIK.Vehicle.Fuel fuel = (JALVIVIK.Vehicle.Fuel)comp;
                        // Fuel must be filled up to Reservoir only when customer is false.
                        // Customer validation ignores fuel.
                        if (!customer && (fuel == null || fuel.Amount < fuel.Reservoir))
                            fuelProblem = true;
                        break;

                    default:
                        // Any other part, such as the gearbox or battery, can lower the generic
                        // level.
                        cond = comp.GetCondition();
                        if (cond < condGeneric)
                        {
                            condGeneric = cond;
                        }
                        break;
                }
            }
            // Any entry left in the list means a required part was not mounted.
            if (requiredParts.Count > 0)
                missingpartProblem = true;
            if (condSafety < minSafety)
                safetyProblem = true;
            if (condGeneric < minGeneric)
                genericProblem = true;

            // For example, Family Normal needs a paint score of 0.9, so a body with 0.15 rust
            // (score 0.85) fails. Worker missions never check paint.
            if (kind != Kind.Worker && paint < minPaint)
                paintProblem = true;
        }

        // set minimum values
        private void SetMinimumLevels()
        {
            // Thresholds rise with grade. Race keeps minPaint at 0.95 for every grade, Worker
            // leaves minPaint untouched, and only Race Normal demands NEW generic parts.
            switch (kind)
            {
                case Kind.Family:
                    switch (grade)
                    {
                        case Grade.Low:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.BAD;
                            minPaint = 0.5f;
                            break;
                        case Grade.Medium:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.USED;
                            minPaint = 0.75f;
                            break;
                        case Grade.Normal:
                            minSafety = VComp.Condition.NEW;
                            minGeneric = VComp.Condition.GOOD;
                            minPaint = 0.9f;
                            break;
                    }
                    break;
                case Kind.Worker:
                    switch (grade)
                    {
                        case Grade.Low:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.BAD;
                            break;
                        case Grade.Medium:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.USED;
                            break;
                        case Grade.Normal:
                            minSafety = VComp.Condition.NEW;
                            minGeneric = VComp.Condition.GOOD;
                            break;
                    }
                    break;
                case Kind.Original:
                    switch (grade)
                    {
                        case Grade.Low:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.BAD;
                            minPaint = 0.5f;
                            break;
                        case Grade.Medium:
                            minSafety = VComp.Condition.GOOD;
                            minGeneric = VComp.Condition.USED;
                            minPaint = 0.75f;
                            break;
                        case Grade.Normal:
                            minSafety = VComp.Condition.NEW;
                            minGeneric = VComp.Condition.GOOD;
                            minPaint = 0.95f;
                            break;
                    }
                    break;
                case Kind.Race:
                    switch (grade)
                    {
                        case Grade.Low:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.USED;
                            minPaint = 0.95f;
                            break;
                        case Grade.Medium:
                            minSafety = VComp.Condition.GOOD;
                            minGeneric = VComp.Condition.GOOD;
                            minPaint = 0.95f;
                            break;
                        case Grade.Normal:
                            minSafety = VComp.Condition.NEW;
                            minGeneric = VComp.Condition.NEW;
                            minPaint = 0.95f;
                            break;
                    }
                    break;
            }
        }

        public void ApplyPenaltyPoint(VComponent compId)
        {
            // Only Motor, GearBox, DifferentialBox and Supercharger carry a penalty; any other id
            // does nothing.
            if (penaltyPoint.ContainsKey(compId))
            {
                // The penalty applies only when the player's current car is the mission car.
                if (player.car.Name != missionCar)
                    return;
                JALVIVIK.Vehicle.Stats stats = (JALVIVIK.Vehicle.Stats)player.car.Get("Stats", "Root");
                // Points drop by a percentage of the current value, so penalties compound. For
                // example, 20 points lose 35% for a motor to become 13, then 25% for a gearbox to
                // become 9.75.
                stats.RacePoints -= stats.RacePoints * (penaltyPoint[compId] / 100);
                String msg = I18nExtension.i18n("dialog.charlie_missioncar_penalty_applied.text").Replace("[component]", compId.ToString());
                SpeechBubble(msg, speeker: "charlie");
            }
        }

        public override string GetMapPlace()
        {
            // Returns the delivery point chosen by the intro state.
            return deliverPoi;
        }
        public override Task[] GetTasklist()
        {
            List<Task> tasks = new List<Task>();
            bool isAccepted = !string.IsNullOrEmpty(missionCar);

            if (string.IsNullOrEmpty(car))
            {
                // The buy-car task appears only when the mission supplied no car. It is marked
                // done once a mission car has been accepted.
                Task t1 = new Task(I18nExtension.i18n("mission.task.buycar"), isAccepted ? TaskState.DONE : TaskState.UNFINISHED);
                tasks.Add(t1);
            }
            // After delivery the flags are not refreshed, and every task below is forced to DONE
            // through the semaphore test.
            if (GetSemaphoreValue("missioncar_delivered") != TaskState.DONE)
            {
                // Customer validation ignores fuel, so the safety, generic and paint tasks do not
                // depend on the tank.
                ValidateCar(true);
            }

            if (this.kind == Kind.Race)
            {
                // The racing points task uses the value stored by the last CheckCar.
                Task t1 = new Task(I18nExtension.i18n("mission.task.collect_racepoints").Replace("[racepoints]", requestedRacePoints.ToString()), (GetSemaphoreValue("missioncar_delivered") == TaskState.DONE || racingPoints >= requestedRacePoints) ? TaskState.DONE : TaskState.UNFINISHED);
                tasks.Add(t1);
            }

            bool safetyOk = GetSemaphoreValue("missioncar_delivered") == TaskState.DONE || !safetyProblem;
            // The status text is the localized name of minSafety in lower case, as set by the
            // validation just above.
            Task t2 = new Task(I18nExtension.i18n("mission.task.prepare_car_safety").Replace("[status]", I18nExtension.i18n(String.Format("common.status.{0}", minSafety.ToString())).ToLower(CultureInfo.InvariantCulture)), (isAccepted && safetyOk) ? TaskState.DONE : TaskState.UNFINISHED);
            tasks.Add(t2);
            bool genericOk = GetSemaphoreValue("missioncar_delivered") == TaskState.DONE || !genericProblem;

            Task t3 = new Task(I18nExtension.i18n("mission.task.prepare_car_generic").Replace("[status]", I18nExtension.i18n(String.Format("common.status.{0}", minGeneric.ToString())).ToLower(CultureInfo.InvariantCulture)), (isAccepted && genericOk) ? TaskState.DONE : TaskState.UNFINISHED);
            tasks.Add(t3);
            if (kind != Kind.Worker)
            {
                bool paintOk = GetSemaphoreValue("missioncar_delivered") == TaskState.DONE || !paintProblem;
                Task t5 = new Task(I18nExtension.i18n("mission.task.prepare_car_paint"), (isAccepted && paintOk) ? TaskState.DONE : TaskState.UNFINISHED);
                tasks.Add(t5);
            }
            // This second validation with customer false overwrites the flags, fuel included, so
            // it must stay after the itemized tasks are built.
            Task t4 = new Task(I18nExtension.i18n("mission.task.prepare_car"), (GetSemaphoreValue("missioncar_delivered") == TaskState.DONE || ValidateCar(false)) ? TaskState.DONE : TaskState.UNFINISHED);
            tasks.Add(t4);
            Task t6 = new Task(I18nExtension.i18n("mission.task.deliver_car"), GetSemaphoreValue("missioncar_delivered"));
            tasks.Add(t6);
            return tasks.ToArray();
        }
        public override string GetDescription()
        {
            string strTemplate = base.GetDescription();
            // Placeholders in the base template are replaced with the client's localized name, the
            // brand only when one was requested, and the racing points only for Race missions.
            strTemplate = strTemplate.Replace("[npcname]", I18nExtension.i18n(String.Format("drivers.{0}.name", client)));
            if (!String.IsNullOrEmpty(requestedBrand))
            {
                strTemplate = strTemplate.Replace("[brand]", I18nExtension.i18n(String.Format("vcomp.brand.{0}", requestedBrand)));
            }
            if (kind == Kind.Race)
            {
                strTemplate = strTemplate.Replace("[racingpoints]", requestedRacePoints.ToString());
            }
            return strTemplate;

        }

        public override bool isCarSuitable(string carname, string carbrand, JALVIVIK.Vehicle.BodyClass bodyclass, JALVIVIK.Vehicle.BodyVariant bodyvariant)
        {
            // Family missions need the requested brand as a non-pickup sedan, Worker missions need
            // any pickup, and Original missions need the requested brand. Race and MultiOrder
            // accept any car.
            if (kind == Kind.Family)
            {
                if (carbrand != requestedBrand || bodyclass != JALVIVIK.Vehicle.BodyClass.Sedan || bodyvariant == JALVIVIK.Vehicle.BodyVariant.Pickup)
                {
                    return false;
                }
            }
            else if (kind == Kind.Worker)
            {
                if (bodyvariant != JALVIVIK.Vehicle.BodyVariant.Pickup)
                {
                    return false;
                }
            }
            else if (kind == Kind.Original)
            {
                if (carbrand != requestedBrand)
                {
                    return false;
                }
            }
            return true;
        }

        public String GetBrand()
        {
            if (kind == Kind.Family)
            {
                // Random.Range with integers excludes its maximum, so every index it returns is
                // valid. Family brands come only from validFamilyCars.
                return validFamilyCars[UnityEngine.Random.Range(0, validFamilyCars.Length)];
            }

            return carBrands[UnityEngine.Random.Range(0, carBrands.Length)];
        }

        public String GetPoi()
        {
            // deliverPlaces must be filled with at least one entry before this is called, since it
            // starts as an empty array.
            return deliverPlaces[UnityEngine.Random.Range(0, deliverPlaces.Length)].ToString();
        }

        public override string GetTemplateKey()
        {
            switch (kind)
            {
                case Kind.Family:
                    return "Dealer_Family_" + grade.ToString();
                case Kind.Worker:
                    return "Dealer_Worker_" + grade.ToString();
                case Kind.Original:
                    return "Dealer_Original_" + grade.ToString();
                case Kind.Race:
                    // Race missions use the Legend template keys, which the intro uses to pick its
                    // localized text, for example mission.Dealer_Legend_Low.intro.
                    return "Dealer_Legend_" + grade.ToString();
                case Kind.MultiOrder:
                    return "Deale_Multi";
            }
            return "";
        }
    }
}
