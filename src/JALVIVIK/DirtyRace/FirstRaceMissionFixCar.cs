/*
 * Guides the player through swapping a worn oil filter. The steps are: find the engine in the
 * mechanic view, raise the lift, remove the filter, buy one from the newspaper, install it and
 * lower the lift. Progress lives in mission semaphores, which OnEnter rebuilds from the car and
 * garage storage through CheckSemaphores, so re-entering resumes at the right step. OnEvent
 * answers UI events with hints, button flashes and focus changes. The state completes when the
 * lift is lowered with a new filter fitted, or at once on switching to service if one already is.
 * Help reads the same semaphores in step order.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public class FirstRaceMissionFixCar : MissionState
    {
        /// <summary>
        /// One-shot flags so the find-engine and find-filter hints from mechanic-root changes are
        /// each shown once.
        /// </summary>
        bool motorhint = false;
        bool filterhint = false;

        public FirstRaceMissionFixCar(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode newMode)
        {
            mission.InfoShown = true;
            mission.DialogClear();

            GM.Instance.Newspaper.Randomize();
            // Highlights the first required part's ad in the freshly randomized newspaper.
            mission.MarkNewspaperAd(mission.requiredParts[0], true);

            CheckSemaphores();


            mission.DisableGarageButtons();
            mission.FlashButton("MainIcon_Repair");
            FocusManager.Instance.SetFocus("MainIcon_Repair");

            mission.Dialog("firstrace_mechanicmode", true, 0, "charlie");
            return true;
        }

        void CheckSemaphores()
        {
            // A changed filter also counts as removed and bought, so a later step implies the
            // earlier ones.
            Mission.TaskState removed = (FilterRemoved() || FilterChanged() ? Mission.TaskState.DONE : Mission.TaskState.UNFINISHED);
            mission.SetSemaphoreValue("removefilter", removed);

            Mission.TaskState bought = (HasFilter() || FilterChanged() ? Mission.TaskState.DONE : Mission.TaskState.UNFINISHED);
            mission.SetSemaphoreValue("buyfilter", bought);

            Mission.TaskState changed = (FilterChanged() ? Mission.TaskState.DONE : Mission.TaskState.UNFINISHED);
            mission.SetSemaphoreValue("filterchanged", changed);
        }


        public bool FilterRemoved()
        {
            // Get returns null for the root oil filter once it is out, which is what counts as
            // removed.
            OilFilter f = (OilFilter)player.car.Get("OilFilter", "Root");
            return (f == null);
        }


        /// <summary>
        /// Checks the first child under the last mechanic-view root and reports true when it
        /// carries a Motor.
        /// </summary>
        public bool EngineFound()
        {
            if (GM.lastMechanicRoot == null) return false;
            Transform ch = GM.lastMechanicRoot.GetChild(0);
            if (ch == null) return false;
            return (ch.GetComponent<JALVIVIK.Vehicle.Motor>() != null);
        }

        /// <summary>
        /// Same check one level down, looking for an OilFilter under the last mechanic sub view.
        /// </summary>
        public bool FilterFound()
        {
            if (GM.lastMechanicSub == null) return false;
            Transform ch = GM.lastMechanicSub.GetChild(0);
            if (ch == null) return false;
            return (ch.GetComponent<JALVIVIK.Vehicle.OilFilter>() != null);
        }

        /// <summary>
        /// A new filter has Modifier above 0.95. The intro sets the fitted one to 0.1, so only a
        /// replacement passes.
        /// </summary>
        public bool FilterChanged()
        {
            OilFilter f = (OilFilter)player.car.Get("OilFilter", "Root");
            return ((f != null) && (f.Modifier > 0.95f));
        }

        /// <summary>
        /// Searches the spare oil filters stored in the garage parking house for one above the same
        /// 0.95 threshold.
        /// </summary>
        bool HasFilter()
        {
            ParkingHouse ph = ParkingManager.Instance.GetParkingHouse("garage");
            VComp[] spareFilters = ph.GetStoreItems(VComponent.OilFilter);
            foreach (JALVIVIK.Vehicle.VComp spare in spareFilters)
                if (spare.Modifier > 0.95f) return true;
            return false;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI)
            {
                // Hints escalate. Nothing is said once the filter is out. The filter hint comes
                // after the engine is reached; otherwise the engine hint is shown once.
                if (eventName == "mechanic_root_changed")
                {
                    if (FilterRemoved()) return;
                    if (EngineFound() && !filterhint)
                    {
                        mission.DialogClear();
                        mission.Dialog("firstrace_findoilfilter", true, 0, "charlie");
                        filterhint = true;
                        return;
                    }
                    if (!motorhint)
                    {
                        mission.Dialog("firstrace_findengine", true, 0, "charlie");
                        motorhint = true;
                    }
                    return;
                }

                if (eventName == "mechanic_sub_changed")
                {
                    // Prompts removal only while the fitted old filter is in view.
                    if (FilterFound() && !FilterRemoved() && !FilterChanged())
                    {
                        mission.DialogClear();
                        mission.Dialog("firstrace_removefilter", true, 0, "charlie");
                        return;
                    }
                }

                // Switching to service with a new filter already fitted marks both lift steps done
                // and ends the state.
                if (eventName == "switch_to_service")
                {
                    mission.SetSemaphoreValue("mechanicmode", Mission.TaskState.DONE);
                    if (FilterChanged())
                    {
                        mission.SetSemaphoreValue("raiselift", Mission.TaskState.DONE);
                        mission.SetSemaphoreValue("lowerlift", Mission.TaskState.DONE);
                        isComplete = true;
                        return;
                    }

                    mission.DialogClear();
                    mission.DisableGarageButtons();
                    mission.Dialog("firstrace_raiselift", true, 0, "charlie");
                    mission.EnableButton("ServiceIconLift");
                    mission.FlashButton("ServiceIconLift");
                    FocusManager.Instance.SetFocus("ServiceIconLift");
                    return;
                }


                // Raising the lift picks the next hint from the car. If the filter is still
                // fitted, the player is sent to find the engine; otherwise to buy or install,
                // depending on stock.
                if (eventName == "carlift_position_up")
                {
                    mission.DialogClear();
                    mission.DisableGarageButtons();
                    if (!FilterRemoved())
                    {
                        mission.DialogClear();
                        mission.Dialog("firstrace_findengine", true, 0, "charlie");
                        motorhint = true;
                    }
                    else
                    {
                        if (!HasFilter())
                        {
                            mission.Dialog("firstrace_buyfilter", true, 0, "charlie");

                            mission.EnableButton("ServiceIconNewspaper");
                            mission.FlashButton("ServiceIconNewspaper", 1f);
                        }
                        else
                        {
                            mission.Dialog("firstrace_installfilter", true, 0, "charlie");
                            FocusManager.Instance.SetFocus("MechanicButtonSub");
                        }
                    }

                    mission.SetSemaphoreValue("raiselift", Mission.TaskState.DONE);
                    return;
                }

                if (eventName == "carlift_position_down")
                {
                    // Lowering the lift ends the state only once a new filter is fitted; before
                    // that, the event is ignored.
                    if (!FilterChanged()) return;
                    mission.SetSemaphoreValue("lowerlift", Mission.TaskState.DONE);
                    GM.Instance.Event(GameEventType.UI, "notepadinfo_will_be_closed");
                    GM.Instance.HideWindow("NotepadIteminfo");
                    isComplete = true;
                    return;
                }

                if (eventName == "Show")
                {
                    if (data == "Newspaper")
                    {
                        mission.DialogClear();
                        mission.Dialog("firstrace_newspaper", true, 0, "charlie");
                        return;
                    }
                }

                if (eventName == "Hide")
                {
                    if (data == "Newspaper" && HasFilter())
                    {
                        FocusManager.Instance.SetFocus("MechanicButtonSub");
                        return;
                    }
                }

                if (eventName == "newspaper_randomize")
                {
                    // Answers a newspaper reshuffle with a recheck_progress UI event.
                    GM.Instance.Event(GameEventType.UI, "recheck_progress", "", 0.2f);
                    return;
                }

                if (eventName == "newspaper_ad_bought")
                {
                    // Accepts the required ad id, or the same id with new replaced by used.
                    if (data == mission.requiredParts[0] ||
                        data == mission.requiredParts[0].Replace("new", "used"))
                    {
                        mission.SetSemaphoreValue("buyfilter", Mission.TaskState.DONE);
                        mission.DisableGarageButtons();
                        mission.MarkNewspaperAd(mission.requiredParts[0], false);

                        // With the old filter still fitted, removal comes before installing.
                        if (!FilterRemoved())
                        {
                            mission.DialogClear();
                            mission.Dialog("firstrace_removefilter", true, 0, "charlie");
                            FocusManager.Instance.SetFocus("MechanicButtonSub");
                            return;
                        }
                        mission.DialogClear();
                        mission.Dialog("firstrace_installfilter", true, 0, "charlie");
                        FocusManager.Instance.SetFocus("MechanicButtonSub");
                        return;
                    }
                }

                if (eventName == "install_component")
                {
                    try
                    {
                        // data is the part index. Only an oil filter above 0.95 advances to the
                        // lower-lift step.
                        VComp component = VFactory.Instance.GetPart(Int32.Parse(data));
                        if (component != null)
                        {
                            if (component.Id == VComponent.OilFilter)
                            {
                                if (component.Modifier > 0.95f)
                                {
                                    mission.SetSemaphoreValue("filterchanged", Mission.TaskState.DONE);
                                    mission.Dialog("firstrace_lowerlift", true, 0, "charlie");
                                    mission.DisableGarageButtons();
                                    mission.FlashButton("ServiceIconLift");
                                    return;
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }

                if (eventName == "remove_component")
                {
                    try
                    {
                        // data is comma-separated with the part index first.
                        string[] args = data.Split(new[] { ',' });


                        VComp component = VFactory.Instance.GetPart(Int32.Parse(args[0]));
                        if (component != null)
                        {
                            if (component.Id == VComponent.OilFilter)
                            {
                                mission.SetSemaphoreValue("removefilter", Mission.TaskState.DONE);

                                // With no good spare in storage, the player is sent to the
                                // newspaper; otherwise straight to installing.
                                if (!HasFilter())
                                {
                                    mission.DialogClear();
                                    mission.Dialog("firstrace_buyfilter", true, 0, "charlie");
                                    mission.EnableButton("ServiceIconNewspaper");
                                    mission.FlashButton("ServiceIconNewspaper", 1f);
                                    FocusManager.Instance.SetFocus("ServiceIconNewspaper");
                                    return;
                                }
                                else
                                {
                                    mission.DialogClear();
                                    mission.Dialog("firstrace_installfilter", true, 0, "charlie");
                                    mission.DisableGarageButtons();
                                    mission.MarkNewspaperAd(mission.requiredParts[0], false);
                                    FocusManager.Instance.SetFocus("MechanicButtonSub");
                                    return;
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Gives the hint for the first unfinished step in tutorial order and says nothing once
        /// lowerlift is done.
        /// </summary>
        public override void Help()
        {
            if (mission.GetSemaphoreValue("mechanicmode") != Mission.TaskState.DONE)
            {
                mission.Dialog("firstrace_mechanicmode", true, 0, "charlie");
                return;
            }

            if (mission.GetSemaphoreValue("raiselift") != Mission.TaskState.DONE)
            {
                mission.Dialog("firstrace_raiselift", true, 0, "charlie");
                return;
            }

            if (mission.GetSemaphoreValue("removefilter") != Mission.TaskState.DONE)
            {
                mission.Dialog("firstrace_removefilter", true, 0, "charlie");
                return;
            }

            if (mission.GetSemaphoreValue("buyfilter") != Mission.TaskState.DONE)
            {
                mission.Dialog("firstrace_buyfilter", true, 0, "charlie");
                return;
            }

            if (mission.GetSemaphoreValue("filterchanged") != Mission.TaskState.DONE)
            {
                mission.Dialog("firstrace_installfilter", true, 0, "charlie");
                return;
            }

            if (mission.GetSemaphoreValue("lowerlift") != Mission.TaskState.DONE)
            {
                mission.Dialog("firstrace_lowerlift", true, 0, "charlie");
                return;
            }
        }

        public override bool HasHelp()
        {
            return true;
        }

    }
}
