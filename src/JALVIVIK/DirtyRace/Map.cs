/*
 * Drives a map panel with three region maps (Noordu, also called Redland; Yanagin; Dooga), only
 * one of which is shown at a time. On enable it subscribes to GM UI events and the menu button. It
 * shows each track's unknown, locked or open state from Profile and RaceManager, and wires
 * explicit gamepad routes between the buttons. It marks the current mission's destination,
 * registers with FocusManager and posts a short-delayed "map_focus" event to choose the first
 * focus. UI events then switch the map, travel to the backyard, load a track or close the panel.
 * Closing destroys the object, and OnDisable then undoes the subscriptions. activeMapName
 * ("Redland", "Yanagin" or "Dooga") is shared state that drives both mission marking and focus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

namespace JALVIVIK.DirtyRace 
{
    public class Map : MonoBehaviour, IFocusHandler
    {
        public GameObject noorduMap;
        public GameObject yanaginMap;
        public GameObject doogaMap;

        /// <summary>
        /// These names appear as destination strings in MarkMissions, which assigns each one to the
        /// Redland or Yanagin map.
        /// </summary>
        public enum Places
        {
            BABYROO = 0, KINGS_PARK, KINGS_SHADOW, BIG_STONES, MOZZIE_SERVO, YANAGIN_ROAD_REST,
            YANAGIN_RED, YANAGIN_GREEN, YANAGIN_BLUE, YANAGIN_PINK
        }

        public enum TowPlaces
        {
            NOORDU = 0, NOORDU_1, NOORDU_2, NOORDU_3, NOORDU_4, SHADOW, SHADOW_2,
            IMALONA_ENTRY, IMALONA_ENTRY_2, WATERTOWER, WATERTOWER_2, WATERTOWER_3,
            MOZZIE, MOZZIE_2, CAMPING, ROCK, GUTTA_ENTRY, GUTTA_ENTRY_2, GUTTA_ENTRY_3,
            YANAGIN_WOODS, YANAGIN_ENTRY, YANAGIN_ENTRY_2, BACKYARD, BACKYARD_2,
            LONELY_TREE, BOODJA_ENTRY
        }

        public Button garageButton;
        public Button yanaginTableButton;
        public Button doogaTableButton;
        public Button backyardButton;

        public GameObject imalonaUnknown;
        public Button imalonaButton;
        public GameObject imalonaLocked;

        public GameObject yanaginForestUnknown;
        public Button yanaginForestButton;
        public GameObject yanaginForestLocked;

        public GameObject mountYanaginUnknown;
        public Button mountYanaginButton;
        public GameObject mountYanaginLocked;

        public GameObject boodjaLakeUnknown;
        public Button boodjaLakeButton;

        public GameObject doogaMineUnknown;
        public Button doogaMineButton;
        public GameObject doogaMineLocked;

        public GameObject guttaUnknown;
        public Button guttaButton;
        public GameObject guttaLocked;

        /// <summary>
        /// Mission markers are matched by exact GameObject name, either against a destination or
        /// against a map name ("Redland", "Yanagin", "Dooga") when they point to another map.
        /// </summary>
        public GameObject[] RedlandMissions;
        public GameObject[] DoogaMissions;
        public GameObject[] YanaginMissions;
        /// <summary>
        /// These are matched by name suffix against the destination in lower case, whatever map is
        /// active.
        /// </summary>
        public GameObject[] deliveryPlaces;
        public GameObject[] towPlaces;

        // Focus
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Focus targets used by SetCountyFocus. Which Noordu county object gets focus depends on
        /// whether the player switches to Yanagin or Boodja.
        /// </summary>
        public GameObject noorduCountyOnYamagin;
        public GameObject noorduCountyOnDooga;
        public GameObject yanaginCounty;
        public GameObject doogaCounty;
        /// <summary>
        /// Holds "Redland", "Yanagin" or "Dooga". Note that the ChangeMap data "Noordu" and
        /// "Boodja" map to "Redland" and "Dooga".
        /// </summary>
        private String activeMapName;

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            canvasGroup = transform.GetComponent<CanvasGroup>();

            // Each track shows its unknown marker until discovered, then either its locked overlay
            // or its button, depending on RaceManager.IsLocked.
            UpdateTrack("Imalona", imalonaUnknown, imalonaButton.gameObject, "Imalona", imalonaLocked);

            UpdateTrack("Gutta", guttaUnknown, guttaButton.gameObject, "Gutta", guttaLocked);

            UpdateTrack("Yanagin", yanaginForestUnknown, yanaginForestButton.gameObject, "Yanagin", yanaginForestLocked);

            UpdateTrack("MountYanagin", mountYanaginUnknown, mountYanaginButton.gameObject, "MountYanagin", mountYanaginLocked);

            // Boodja Lake has no locked overlay, so only its discovery state is applied.
            UpdatePlace("BoodjaLake", boodjaLakeUnknown, boodjaLakeButton.gameObject);

            UpdateTrack("DoogaMine", doogaMineUnknown, doogaMineButton.gameObject, "DoogaMine", doogaMineLocked);

            UpdateNavigation();

            // The panel always opens on the Noordu map, matching the "Redland" value set just
            // below.
            noorduMap.SetActive(true);
            yanaginMap.SetActive(false);
            doogaMap.SetActive(false);
           
            GM.Instance.Event(GameEventType.UI, "hide_notepad", "", 0f);
            // This must be set before MarkMissions, which uses it to decide which markers to show.
            activeMapName = "Redland";
            MarkMissions();
            UpdateNavigation();
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);

            // Focus is not set here. The event comes back through ProcessUIEvent as "map_focus"
            // after a 0.01 delay, once the focus layer above is registered.
            GM.Instance.Event(GameEventType.UI, "map_focus", "", 0.01f);
        }

        private void UpdateNavigation()
        {
            // A button for an undiscovered track drops out of every route that leads to it.
            bool srAvailable = Profile.Instance.IsDiscovered("Imalona");
            bool rrAvailable = Profile.Instance.IsDiscovered("Gutta");

            // The arguments are ordered up, down, left, right. The garage goes up to Imalona only
            // once Imalona is discovered, down and left to the backyard, and right to Gutta once
            // Gutta is discovered.
            UpdateButtonRoutes(garageButton, imalonaButton, srAvailable, backyardButton, true, backyardButton, true, guttaButton, rrAvailable);
            UpdateButtonRoutes(backyardButton, garageButton, true, yanaginTableButton, true, doogaTableButton, true, garageButton, true);
            UpdateButtonRoutes(yanaginTableButton, backyardButton, true, null, false, doogaTableButton, true, guttaButton, rrAvailable);
            UpdateButtonRoutes(doogaTableButton, imalonaButton, srAvailable, yanaginTableButton, true, null, false, backyardButton, true);
            UpdateButtonRoutes(imalonaButton, null, false, garageButton, srAvailable, doogaTableButton, srAvailable, guttaButton, srAvailable && rrAvailable);
            UpdateButtonRoutes(guttaButton, guttaButton, srAvailable && rrAvailable, null, false, garageButton, rrAvailable, null, false);
        }

        /// <summary>
        /// Each direction is kept only when its flag is true. A button with no active direction
        /// gets mode None.
        /// </summary>
        private void UpdateButtonRoutes(Button button, Button upButton, bool upActive, Button downButton, bool downActive, Button leftButton, bool leftActive, Button rightButton, bool rightActive)
        {
            // Navigation is a struct, so a copy is edited and then assigned back. Changes to the
            // copy alone would not reach the button.
            var nav = button.navigation;
            nav.selectOnUp = upActive ? upButton : null;
            nav.selectOnDown = downActive ? downButton : null;
            nav.selectOnLeft = leftActive ? leftButton : null;
            nav.selectOnRight = rightActive ? rightButton : null;
            // For example, while Imalona is undiscovered, all four flags for imalonaButton are
            // false, so its navigation becomes None.
            nav.mode = (upActive || downActive || leftActive || rightActive) ? Navigation.Mode.Explicit : Navigation.Mode.None;
            button.navigation = nav;
        }

        /// <summary>
        /// This also runs when CloseMap destroys the panel, so every subscription made in OnEnable
        /// is removed.
        /// </summary>
        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Hide":
                    // Hide events addressed to other panels are ignored.
                    if (data == "Map")
                        CloseMap();
                    break;
                case "Backyard":
                    // A busy player only hears the fail sound, and the map stays open.
                    if (GM.Instance.Player.Busy)
                    {
                        AudioManager.Instance.PlaySound("sfx.ui.fail", 0f);
                        return;
                    }
                    CloseMap(true);
                    // This sends the player's car out of parking, then the game travels to Redland
                    // through a GAME "Race" event.
                    ParkingManager.Instance.RemoveCar(GM.Instance.Player.car.name);
                    GM.Instance.travelToTrack = "Redland";
                    GM.Instance.Event(GameEventType.GAME, "Race", "", 0f);
                    break;
                case "map_focus":
                    FocusManager.Instance.FindFocus(this);
                    break;
                case "Go":
                    if (GM.Instance.Player.Busy)
                    {
                        AudioManager.Instance.PlaySound("sfx.ui.fail", 0f);
                        return;
                    }
                    // The map closes before the track is loaded, so it is gone even when LoadTrack
                    // fails and the message is shown.
                    CloseMap(true);
                    if (!RaceManager.Instance.LoadTrack(data))
                        GM.Instance.Message("message.cannot_load_track", 0f);
                    break;
                case "ChangeMap": 
                    // Switching is skipped unless all three maps are assigned.
                    if (noorduMap != null && yanaginMap != null && doogaMap != null)
                    {
                        switch (data)
                        {
                            case "Yanagin":
                                yanaginMap.SetActive(true);
                                noorduMap.SetActive(false);
                                doogaMap.SetActive(false);
                                // SetCountyFocus runs before activeMapName changes, so it still
                                // sees the map being left.
                                SetCountyFocus(data);
                                activeMapName = "Yanagin";
                                break;
                            case "Noordu":
                                noorduMap.SetActive(true);
                                yanaginMap.SetActive(false);
                                doogaMap.SetActive(false);
                                SetCountyFocus(data);
                                activeMapName = "Redland";
                                break;
                            case "Boodja":
                                doogaMap.SetActive(true);
                                noorduMap.SetActive(false);
                                yanaginMap.SetActive(false);
                                SetCountyFocus(data);
                                activeMapName = "Dooga";
                                break;
                           
                        }

                        // Markers are rebuilt for the new active map. Unrecognised data leaves the
                        // map unchanged, but markers are still re-marked.
                        MarkMissions();
                    }
                    break;
            }
        }

        /// <summary>
        /// This chooses focus from the map being left. Leaving Yanagin focuses yanaginCounty and
        /// leaving Dooga focuses doogaCounty. Going from Redland to Yanagin focuses
        /// noorduCountyOnYamagin, and from Redland to Boodja focuses noorduCountyOnDooga. Redland
        /// to Noordu sets no focus.
        /// </summary>
        private void SetCountyFocus(String newActiveMapName)
        {
            switch (activeMapName)
            {
                case "Yanagin":
                    FocusManager.Instance.SetFocus(yanaginCounty);
                    break;
                case "Redland":
                    if (newActiveMapName == ("Yanagin"))
                        FocusManager.Instance.SetFocus(noorduCountyOnYamagin);
                    else if (newActiveMapName == ("Boodja"))
                        FocusManager.Instance.SetFocus(noorduCountyOnDooga);
                    break;
                case "Dooga":
                    FocusManager.Instance.SetFocus(doogaCounty);
                    break;
            }
        }

        /// <summary>
        /// There are three states: unknown (not discovered), locked, or open. Without both trackid
        /// and locked, a discovered place always shows its icon.
        /// </summary>
        private void UpdateTrack(string place, GameObject unknown, GameObject icon, string trackid = null, GameObject locked = null)
        {
            if (!Profile.Instance.IsDiscovered(place))
            {
                unknown.SetActive(true);
                if (locked != null)
                {
                    // While the place is unknown, the locked overlay is hidden so that only the
                    // unknown marker shows.
                    locked.SetActive(false);
                }
                icon.SetActive(false);
            }
            else
            {
                unknown.SetActive(false);
                if (locked != null && trackid != null)
                {
                    var val = RaceManager.Instance.IsLocked(trackid);
                    locked.SetActive(val);
                    icon.SetActive(!val);
                }
                else
                    icon.SetActive(true);
            }
        }

        /// <summary>
        /// This is the two-state form of UpdateTrack for places that have no locked overlay.
        /// </summary>
        private void UpdatePlace(string place, GameObject unknown, GameObject icon)
        {
            if (!Profile.Instance.IsDiscovered(place))
            {
                unknown.SetActive(true);
                icon.SetActive(false);
            }
            else
            {
                unknown.SetActive(false);
                icon.SetActive(true);
            }
        }

        /// <summary>
        /// First clears all markers, then shows the current mission's destination. A destination on
        /// another map lights the marker named after that map on the active map. For example, on
        /// Redland with destination "YANAGIN_RED", the Redland marker named "Yanagin" is shown.
        /// </summary>
        private void MarkMissions()
        {
            DisableMissions();

            // Find map and destination to mark
            Mission mission = MissionControl.Instance.Mission;

            if (mission == null)
                return;

            String destination = mission.GetMapPlace();

            if (string.IsNullOrEmpty(destination) == false && destination != null)
            {
                // A destination outside the cases below keeps "id", which matches no map name, so
                // the else branches look for a marker named after the destination itself on the
                // active map.
                string destMap = "id"; // needed for if statement...
                switch (destination)
                {
                    case "Imalona":
                    case "Gutta":
                    case "BABYROO":
                    case "KINGS_PARK":
                    case "KINGS_SHADOW":
                    case "BIG_STONES":
                    case "MOZZIE_SERVO":
                    case "YANAGIN_ROAD_REST":
                        destMap = "Redland";
                        break;
                    case "YanaginForest":
                    case "MountYanagin":
                    case "YANAGIN_RED":
                    case "YANAGIN_GREEN":
                    case "YANAGIN_BLUE":
                    case "YANAGIN_PINK":
                        destMap = "Yanagin";
                        break;
                    case "Boodja":
                    case "BoodjaLake400":
                    case "BoodjaLake800":
                    case "BoodjaLake1600":
                    case "BulletRun":
                    case "DoogaMine":
                        destMap = "Dooga";
                        break;
                }

                switch (activeMapName)
                {
                    case "Redland":
                        if (destMap == "Yanagin")
                        {
                            EnablePoi("Redland", "Yanagin");
                        }
                        else if (destMap == "Dooga")
                        {
                            EnablePoi("Redland", "Dooga");
                        }
                        else
                        {
                            EnablePoi("Redland", destination);
                        }
                        break;
                    case "Yanagin":
                        if (destMap == "Redland")
                        {
                            EnablePoi("Yanagin", "Redland");
                        }
                        else if (destMap == "Dooga")
                        {
                            EnablePoi("Yanagin", "Dooga");
                        }
                        else
                        {
                            EnablePoi("Yanagin", destination);
                        }
                        break;
                    case "Dooga":
                        if (destMap == "Yanagin")
                        {
                            EnablePoi("Dooga", "Yanagin");
                        }
                        else if (destMap == "Redland")
                        {
                            EnablePoi("Dooga", "Redland");
                        }
                        else
                        {
                            EnablePoi("Dooga", destination);
                        }
                        break;
                }


                // For example, destination "BABYROO" turns on any delivery or tow object whose
                // name ends in "babyroo".
                foreach (GameObject obj in deliveryPlaces)
                {
                    if (obj.name.EndsWith(destination.ToLower(CultureInfo.InvariantCulture)))
                    {
                        obj.SetActive(true);
                    }
                }

                foreach (GameObject obj in towPlaces)
                {
                    if (obj.name.EndsWith(destination.ToLower(CultureInfo.InvariantCulture)))
                    {
                        obj.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// With removeCar, the player's car (if any) leaves parking. The panel is then destroyed,
        /// which triggers OnDisable.
        /// </summary>
        private void CloseMap(bool removeCar = false)
        {
            if (removeCar && GM.Instance.Player.car != null)
                ParkingManager.Instance.RemoveCar(GM.Instance.Player.car.name);
            FocusManager.Instance.RemoveHints();
            Destroy(gameObject);
        }

        /// <summary>
        /// The menu button closes the map without removing the car.
        /// </summary>
        private void OnMenuButtonDown()
        {
            CloseMap();
        }

        /// <summary>
        /// Hides every marker in all five arrays, so MarkMissions can start from a clean state.
        /// </summary>
        private void DisableMissions()
        {
            foreach (GameObject obj in RedlandMissions)
            {
                obj.SetActive(false);
            }
            foreach (GameObject obj in YanaginMissions)
            {
                obj.SetActive(false);
            }
            foreach (GameObject obj in DoogaMissions)
            {
                obj.SetActive(false);
            }
            foreach (GameObject obj in deliveryPlaces)
            {
                obj.SetActive(false);
            }
            foreach (GameObject obj in towPlaces)
            {
                obj.SetActive(false);
            }
        }

        private void EnablePoi(string map, string name)
        {
            switch (map)
            {
                case "Redland":
                    EnablePoiOnMap(RedlandMissions, name);
                    break;
                case "Yanagin":
                    EnablePoiOnMap(YanaginMissions, name);
                    break;
                case "Dooga":
                    EnablePoiOnMap(DoogaMissions, name);
                    break;
            }
        }

        /// <summary>
        /// Every object whose name exactly equals the given name is enabled, not just the first.
        /// </summary>
        private void EnablePoiOnMap(GameObject[] pois, string name)
        {
            foreach (GameObject obj in pois)
            {
                if (obj.name == name)
                {
                    obj.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Looks for the Garage button on Redland and the Noordu button on the other maps. It
        /// returns FAIL when no child Button has that name.
        /// </summary>
        public FindFocusResult FindFocus(bool force)
        {
            Button[] focusables = transform.GetComponentsInChildren<Button>();
            foreach (Button o in focusables)
            {
                switch (activeMapName)
                {
                    case "Redland":
                        if (o.name == "Garage")
                        {
                            FocusManager.Instance.SetFocus(o.gameObject);
                            return FindFocusResult.SUCCESS;
                        }
                        break;
                    case "Yanagin":
                    case "Dooga":
                        if (o.name == "Noordu")
                        {
                            FocusManager.Instance.SetFocus(o.gameObject);
                            return FindFocusResult.SUCCESS;
                        }
                        break;
                }

            }
            return FindFocusResult.FAIL;
        }

        /// <summary>
        /// Toggles the panel's own CanvasGroup, which is fetched in OnEnable, so these should only
        /// be called while the panel is enabled.
        /// </summary>
        public void EnableInteraction()
        {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        /// <summary>
        /// A button belongs to this panel only if the nearest CanvasGroup at or above it is this
        /// panel's own group. A button inside a nested CanvasGroup would not count.
        /// </summary>
        public bool HasButton(Button button)
        {
            var findCg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return findCg != null && HasCanvasGroup(findCg);
        }

        public bool HasObject(GameObject obj)
        {
            var findCg = obj.GetComponentInParent<CanvasGroup>();
            return findCg != null && HasCanvasGroup(findCg);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
