/*
 * Scripted tutorial mission: a first race at Gutta in a starter car that needs a service. Start
 * builds the five states in State enum order. It seeds the step semaphores when none exist, and it
 * skips straight to Finish when the mission is already complete. The Allow overrides limit buying,
 * selling and part removal to what the tutorial steps need. GetTasklist reports semaphore progress
 * to the player.
 */
using JALVIVIK.Vehicle;
using System;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    public class FirstRaceMission : Mission
    {
        /// <summary>
        /// Model name of the tutorial car. It is copied into missionCar, and a car of this model
        /// cannot be sold.
        /// </summary>
        public string startCar;

        public bool mechanicMode = false;

        /// <summary>
        /// These values are the ids given to the states added in Start, in the same order.
        /// </summary>
        enum State
        {
            Intro,
            FixCar,
            ServiceCar,
            Race,
            Finish
        }

        public bool raiselift = false;


        protected override void Start()
        {
            base.Start();

            Profile.Instance.EnableSave = true;
            SetGarageButtons(false);

            // A finished mission is closed again and its garage buttons restored instead of
            // rebuilding the states.
            if (IsMissionComplete() == TaskState.DONE) //not first time
            {
                Finish();
                SetGarageButtons(true);
                return;
            }

            states.Clear();
            // Only an empty set is seeded, so values already present are kept.
            if (semaphores.Count == 0)
            {
                semaphores.Add("servicemode", TaskState.UNFINISHED);
                semaphores.Add("raiselift", TaskState.UNFINISHED);
                semaphores.Add("removefilter", TaskState.UNFINISHED);
                semaphores.Add("buyfilter", TaskState.UNFINISHED);
                semaphores.Add("filterchanged", TaskState.UNFINISHED);
                semaphores.Add("lowerlift", TaskState.UNFINISHED);
                semaphores.Add("washed", TaskState.UNFINISHED);
                semaphores.Add("waterfilled", TaskState.UNFINISHED);
                semaphores.Add("oilchanged", TaskState.UNFINISHED);
                semaphores.Add("racedone", TaskState.UNFINISHED);
                semaphores.Add("removedcar", TaskState.UNFINISHED);

            }

            states.Add(new FirstRaceMissionIntro(this, (int)State.Intro));
            states.Add(new FirstRaceMissionFixCar(this, (int)State.FixCar));
            states.Add(new FirstRaceMissionService(this, (int)State.ServiceCar));
            states.Add(new FirstRaceMissionRace(this, (int)State.Race));
            states.Add(new FirstRaceMissionFinish(this, (int)State.Finish));

            missionCar = startCar;
        }



        /// <summary>
        /// Lists five player-facing tasks. Intermediate steps such as the lift and filter removal
        /// are tracked but not shown.
        /// </summary>
        public override Mission.Task[] GetTasklist()
        {

            List<Task> result = new List<Task>();

            Task t1 = new Task("mission.task.change_oilfilter".i18n(), GetSemaphoreValue("filterchanged"));
            result.Add(t1);

            Task t2 = new Task("mission.task.washcar".i18n(), GetSemaphoreValue("washed"));
            result.Add(t2);

            Task t4 = new Task("mission.task.fillwater".i18n(), GetSemaphoreValue("waterfilled"));
            result.Add(t4);

            Task t5 = new Task("mission.task.changeoil".i18n(), GetSemaphoreValue("oilchanged"));
            result.Add(t5);

            // The [track] placeholder in the translated text is replaced with Gutta.
            Task t6 = new Task("mission.task.race".i18n().Replace("[track]", "Gutta"), GetSemaphoreValue("racedone"));
            result.Add(t6);

            return result.ToArray();
        }

        /// <summary>
        /// Reinitialises mc after the base finish. Start also reaches this for an already completed
        /// mission.
        /// </summary>
        public override bool Finish(bool cancel = false)
        {
            bool ret = base.Finish(cancel);

            mc.Init(true);
            mc.InitMission();
            return ret;
        }

        public override TaskState IsMissionComplete()
        {
            // Completion needs both the Race state or later and the removedcar step set by the
            // finish state.
            if (stateId >= (int)State.Race && GetSemaphoreValue("removedcar") == TaskState.DONE)
                return TaskState.DONE;

            return TaskState.UNFINISHED;
        }

        public override bool AllowToSell(JALVIVIK.Vehicle.CarLogic car, bool dialog = false)
        {
            if (car.Model == startCar)
                return false;

            return true;
        }

        /// <summary>
        /// Only ads whose id appears in requiredParts may be bought; anything else gets a refusal
        /// dialog.
        /// </summary>
        public override bool AllowToBuy(Ad ad, bool dialog = false)
        {
            if (requiredParts != null && requiredParts.Length > 0)
            {
                foreach (string part in requiredParts)
                {
                    if (part == ad.id)
                        return true;
                }
            }

            Dialog("firstrace_buynotallowed", true, 0, "charlie");
            return false;
        }

        public override bool AllowButtons()
        {
            return false;
        }

        /// <summary>
        /// Only the oil filter may be removed, and only while filterchanged is unfinished. Every
        /// other part is refused with a dialog.
        /// </summary>
        public override bool AllowPartToRemove(VComp comp, bool dialog = false)
        {
            if (comp.Id.ToString() == "OilFilter")
            {

                if (GetSemaphoreValue("filterchanged") == TaskState.UNFINISHED)
                {
                    return true;
                }
                else
                {
                    Dialog("firstrace_keepfilter", true, 0, "charlie");
                    return false;
                }
            }
            Dialog("firstrace_donotremove", true, 0, "charlie");
            return false;
        }

        public override string GetMapPlace()
        {
            return "Gutta";
        }

        public override bool BlocksRaceEvents()
        {
            return true;
        }

        public override bool IsCancellable()
        {
            return false;
        }

        public override bool IsJobEnabled()
        {
            return false;
        }

    }

}
