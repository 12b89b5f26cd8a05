/*
 * Keeps keyboard and controller navigation between the garage's button groups in step with what is
 * on screen. Each frame, Update packs several things into a bit mask: which of the four panels are
 * visible, which buttons are interactable, and whether a job header is present. It rebuilds
 * explicit Unity UI navigation only when that mask differs from the previous one. UpdateNavigation
 * stacks the groups from top to bottom: the job header (or the profile if there is none), then the
 * mechanic sub button, then the main or service icons. Each group is linked to the nearest active
 * group above and below it. Vertical targets are chosen by closeness of world-space center x, and
 * left/right links chain the interactable buttons in array order.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class GarageFocusHandler : MonoBehaviour
    {
        private void Awake()
        {
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the pair balanced, so a
            // disabled handler receives no job_start or job_finish events.
            GM.OnUIEvent += this.ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= this.ProcessUIEvent;
        }

        private void Update()
        {
            // lastState starts at 0, so the first rebuild happens on the first frame in which any
            // bit is set. After that, navigation is rewired only on frames where visibility,
            // interactability or the job header changes.
            long state = this.GetState();
            if (state != this.lastState)
            {
                this.lastState = state;
                this.UpdateNavigation();
            }
            if (this.profile != null)
            {
                // The mission badge is refreshed every frame from MissionControl, separately from
                // the navigation rebuild.
                this.profile.missionBadge.enabled = MissionControl.Instance.Mission != null;
            }
        }

        private long GetState()
        {
            // Bit layout: bit 0 is profile, 1 mechanic, 2 main icons, 3 service icons, then one
            // bit per profile, main and service button in array order, then the sub button, then
            // the job header. For example, profile and main visible (1 + 4) plus only the first
            // profile button interactable (1 << 4 = 16) gives 21. The mask is only compared for
            // equality, so the positions just need to be consistent from frame to frame.
            long bit = 1L;
            long state = 0L;
            if (this.profile.gameObject.activeInHierarchy)
            {
                state |= bit;
            }
            bit <<= 1;
            if (this.mechanicButtons.gameObject.activeInHierarchy)
            {
                state |= bit;
            }
            bit <<= 1;
            if (this.mainIcons.gameObject.activeInHierarchy)
            {
                state |= bit;
            }
            bit <<= 1;
            if (this.serviceIcons.gameObject.activeInHierarchy)
            {
                state |= bit;
            }
            bit <<= 1;
            for (int i = 0; i < this.profile.buttonset.Length; i++)
            {
                if (this.profile.buttonset[i].interactable)
                {
                    state |= bit;
                }
                bit <<= 1;
            }
            for (int i = 0; i < this.mainIcons.buttonset.Length; i++)
            {
                if (this.mainIcons.buttonset[i].interactable)
                {
                    state |= bit;
                }
                bit <<= 1;
            }
            for (int i = 0; i < this.serviceIcons.buttonset.Length; i++)
            {
                if (this.serviceIcons.buttonset[i].interactable)
                {
                    state |= bit;
                }
                bit <<= 1;
            }
            if (this.mechanicButtons.subButton.interactable)
            {
                state |= bit;
            }
            bit <<= 1;
            // The job header has its own bit, so a header that appears or disappears through UI
            // events triggers a rebuild even when no panel changed.
            if (this.jobHeader != null)
            {
                state |= bit;
            }
            return state;
        }

        private void UpdateNavigation()
        {
            // When a job header is present it takes the top row in place of the profile, and the
            // profile buttons are not rewired at all.
            if (this.jobHeader != null)
            {
                GarageFocusHandler.ButtonSet below = GarageFocusHandler.ButtonSet.NONE;
                if (this.mechanicButtons.gameObject.activeInHierarchy)
                {
                    below = GarageFocusHandler.ButtonSet.MECHANIC;
                }
                else if (this.mainIcons.gameObject.activeInHierarchy)
                {
                    below = GarageFocusHandler.ButtonSet.MAIN;
                }
                else if (this.serviceIcons.gameObject.activeInHierarchy)
                {
                    below = GarageFocusHandler.ButtonSet.SERVICE;
                }
                // The help button gets only a down link: the mechanic sub button if visible,
                // otherwise the main or service button whose center x is closest to the help
                // button. Up is null, and left and right are cleared by UpdateButton.
                this.UpdateButton(this.jobHeader.helpButton, null, this.FindSelectableVertical(below, this.GetWorldCenterX(this.jobHeader.helpButton.GetComponent<RectTransform>())));
            }
            else if (this.profile.gameObject.activeInHierarchy)
            {
                GarageFocusHandler.ButtonSet below = GarageFocusHandler.ButtonSet.NONE;
                if (this.mechanicButtons.gameObject.activeInHierarchy)
                {
                    below = GarageFocusHandler.ButtonSet.MECHANIC;
                }
                else if (this.mainIcons.gameObject.activeInHierarchy)
                {
                    below = GarageFocusHandler.ButtonSet.MAIN;
                }
                else if (this.serviceIcons.gameObject.activeInHierarchy)
                {
                    below = GarageFocusHandler.ButtonSet.SERVICE;
                }
                // The profile is the top row here, so nothing lies above it.
                this.UpdateButtonset(ref this.profile.buttonset, GarageFocusHandler.ButtonSet.NONE, below);
            }
            if (this.mechanicButtons.gameObject.activeInHierarchy)
            {
                GarageFocusHandler.ButtonSet above = GarageFocusHandler.ButtonSet.NONE;
                if (this.jobHeader != null)
                {
                    above = GarageFocusHandler.ButtonSet.JOBHEADER;
                }
                else if (this.profile.gameObject.activeInHierarchy)
                {
                    above = GarageFocusHandler.ButtonSet.PROFILE;
                }
                GarageFocusHandler.ButtonSet below = GarageFocusHandler.ButtonSet.NONE;
                if (this.mainIcons.gameObject.activeInHierarchy)
                {
                    below = GarageFocusHandler.ButtonSet.MAIN;
                }
                else if (this.serviceIcons.gameObject.activeInHierarchy)
                {
                    below = GarageFocusHandler.ButtonSet.SERVICE;
                }
                // Both vertical neighbours are looked up from the sub button's center x. For the
                // MECHANIC and JOBHEADER sets the x is ignored, because each holds a single
                // button.
                UnityEngine.UI.Selectable top = this.FindSelectableVertical(above, this.GetWorldCenterX(this.mechanicButtons.subButton.rectTransform));
                UnityEngine.UI.Selectable bottom = this.FindSelectableVertical(below, this.GetWorldCenterX(this.mechanicButtons.subButton.rectTransform));
                this.UpdateButton(this.mechanicButtons.subButton, top, bottom);
            }
            if (this.mainIcons.gameObject.activeInHierarchy)
            {
                GarageFocusHandler.ButtonSet above = GarageFocusHandler.ButtonSet.NONE;
                if (this.mechanicButtons.gameObject.activeInHierarchy)
                {
                    above = GarageFocusHandler.ButtonSet.MECHANIC;
                }
                else if (this.jobHeader != null)
                {
                    above = GarageFocusHandler.ButtonSet.JOBHEADER;
                }
                else if (this.profile.gameObject.activeInHierarchy)
                {
                    above = GarageFocusHandler.ButtonSet.PROFILE;
                }
                // Main and service icons are both treated as bottom rows with nothing below. Rows
                // above pick main before service as their down target.
                this.UpdateButtonset(ref this.mainIcons.buttonset, above, GarageFocusHandler.ButtonSet.NONE);
            }
            if (this.serviceIcons.gameObject.activeInHierarchy)
            {
                GarageFocusHandler.ButtonSet above = GarageFocusHandler.ButtonSet.NONE;
                if (this.mechanicButtons.gameObject.activeInHierarchy)
                {
                    above = GarageFocusHandler.ButtonSet.MECHANIC;
                }
                else if (this.jobHeader != null)
                {
                    above = GarageFocusHandler.ButtonSet.JOBHEADER;
                }
                else if (this.profile.gameObject.activeInHierarchy)
                {
                    above = GarageFocusHandler.ButtonSet.PROFILE;
                }
                this.UpdateButtonset(ref this.serviceIcons.buttonset, above, GarageFocusHandler.ButtonSet.NONE);
            }
        }

        /// <summary>
        /// For each interactable button, up and down go to the button nearest its center x in the
        /// given groups. Left is the previous interactable button and right the next one, so
        /// disabled buttons are skipped. For buttons [A, B disabled, C], A.right is C and C.left is
        /// A. Disabled buttons keep Explicit mode with all four links cleared.
        /// </summary>
        private void UpdateButtonset(ref UnityEngine.UI.Button[] selectables, GarageFocusHandler.ButtonSet topGroup, GarageFocusHandler.ButtonSet bottomGroup)
        {
            UnityEngine.UI.Selectable previous = null;
            for (int i = 0; i < selectables.Length; i++)
            {
                // Navigation is a struct, so it is copied, edited and written back on every path;
                // edits to the copy alone would have no effect.
                UnityEngine.UI.Navigation navigation = selectables[i].navigation;
                // Explicit mode makes Unity follow only these links instead of choosing neighbours
                // automatically.
                navigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
                if (selectables[i].interactable)
                {
                    float centerX = this.GetWorldCenterX(selectables[i].GetComponent<RectTransform>());
                    navigation.selectOnDown = this.FindSelectableVertical(bottomGroup, centerX);
                    navigation.selectOnUp = this.FindSelectableVertical(topGroup, centerX);
                    navigation.selectOnLeft = previous;
                    navigation.selectOnRight = this.FindSelectableOnRight(i, ref selectables);
                    previous = selectables[i];
                }
                else
                {
                    navigation.selectOnDown = null;
                    navigation.selectOnUp = null;
                    navigation.selectOnLeft = null;
                    navigation.selectOnRight = null;
                }
                selectables[i].navigation = navigation;
            }
        }

        /// <summary>
        /// Sets up to two vertical links on a single button and clears both horizontal ones. The
        /// navigation struct is copied and written back in the same way as in UpdateButtonset.
        /// </summary>
        private void UpdateButton(UnityEngine.UI.Selectable selectable, UnityEngine.UI.Selectable top, UnityEngine.UI.Selectable bottom)
        {
            UnityEngine.UI.Navigation navigation = selectable.navigation;
            navigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
            navigation.selectOnDown = bottom;
            navigation.selectOnUp = top;
            navigation.selectOnLeft = null;
            navigation.selectOnRight = null;
            selectable.navigation = navigation;
        }

        /// <summary>
        /// NONE returns null, meaning no neighbour in that direction. MECHANIC returns the sub
        /// button whether or not it is interactable. JOBHEADER dereferences jobHeader, and callers
        /// only pass it when jobHeader is non-null.
        /// </summary>
        private UnityEngine.UI.Selectable FindSelectableVertical(GarageFocusHandler.ButtonSet set, float x)
        {
            if (set == GarageFocusHandler.ButtonSet.MECHANIC)
            {
                return this.mechanicButtons.subButton;
            }
            if (set == GarageFocusHandler.ButtonSet.PROFILE)
            {
                return this.FindSelectableForX(ref this.profile.buttonset, x);
            }
            if (set == GarageFocusHandler.ButtonSet.MAIN)
            {
                return this.FindSelectableForX(ref this.mainIcons.buttonset, x);
            }
            if (set == GarageFocusHandler.ButtonSet.SERVICE)
            {
                return this.FindSelectableForX(ref this.serviceIcons.buttonset, x);
            }
            if (set == GarageFocusHandler.ButtonSet.JOBHEADER)
            {
                return this.jobHeader.helpButton;
            }
            return null;
        }

        /// <summary>
        /// Returns the first interactable button after index, or null if there is none, which
        /// leaves the last active button with no right link.
        /// </summary>
        private UnityEngine.UI.Selectable FindSelectableOnRight(int index, ref UnityEngine.UI.Button[] selectables)
        {
            for (int i = index + 1; i < selectables.Length; i++)
            {
                if (selectables[i].interactable)
                {
                    return selectables[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the interactable button whose world center x is nearest to x. For x = 100 and
        /// centers 40, 130 and 160, the distances are 60, 30 and 60, so the button at 130 wins. On
        /// a tie the strict comparison keeps the earlier button. With no interactable button the
        /// result is null.
        /// </summary>
        private UnityEngine.UI.Selectable FindSelectableForX(ref UnityEngine.UI.Button[] selectables, float x)
        {
            UnityEngine.UI.Selectable result = null;
            float closestDistance = float.MaxValue;
            for (int i = 0; i < selectables.Length; i++)
            {
                if (selectables[i].interactable)
                {
                    float distance = Mathf.Abs(this.GetWorldCenterX(selectables[i].GetComponent<RectTransform>()) - x);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        result = selectables[i];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only job_start and job_finish matter; every other event returns without effect. Because
        /// jobHeader feeds the last bit of GetState, either change causes a navigation rebuild on
        /// the next Update.
        /// </summary>
        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName != "job_start")
            {
                if (!(eventName == "job_finish"))
                {
                    return;
                }
                this.jobHeader = null;
                return;
            }
            else
            {
                // The leading slash restricts the lookup to a root-level object. If nothing is
                // found, jobHeader keeps whatever value it already had.
                GameObject gameObject = GameObject.Find("/JobHeader");
                if (gameObject != null)
                {
                    this.jobHeader = gameObject.GetComponent<JobHeader>();
                }
                return;
            }
        }

        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so averaging
        /// corners 0 and 2 gives the horizontal center regardless of where the pivot sits.
        /// </summary>
        private float GetWorldCenterX(RectTransform rt)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return (corners[0].x + corners[2].x) / 2f;
        }

        /// <summary>
        /// The four panel references are expected to be assigned in the inspector. GetState and
        /// UpdateNavigation use them without null checks.
        /// </summary>
        public GarageProfile profile;

        public GarageMechanicButtons mechanicButtons;

        public MainIcons mainIcons;

        public ServiceIcons serviceIcons;

        /// <summary>
        /// Runtime-only: set on job_start and cleared on job_finish, never serialized.
        /// </summary>
        private JobHeader jobHeader;

        /// <summary>
        /// The GetState mask from the last rebuild.
        /// </summary>
        private long lastState;

        /// <summary>
        /// Names a group as a navigation target. NONE stands for no neighbour.
        /// </summary>
        private enum ButtonSet
        {
            NONE,
            PROFILE,
            MECHANIC,
            MAIN,
            SERVICE,
            JOBHEADER
        }
    }
}
