/*
 * In-race pause menu that, while enabled, listens for UI events, registers its menu-button handler
 * and a focus layer, and adds one to a shared menu counter. Disabling undoes the event, handler
 * and counter steps and reapplies the profile's sfx volume. Each menu action first runs the same
 * close routine, which removes hints, drops the focus layer and raises a UI Hide event named after
 * this object, then raises its own race or window event. Focus and interaction queries compare
 * against the CanvasGroup cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class RaceMenu : MonoBehaviour, IFocusHandler
    {
        private CanvasGroup canvasGroup;

        void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;

            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            // Paired with the decrement in OnDisable, so enabling and disabling leave the count
            // unchanged.
            GM.Instance.MenuRefCount += 1;

            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;

            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount -= 1;

            AudioManager.Instance.ChangeSfxVolume(Profile.sfxVolume);
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "racemenu_restart_race":
                    OnMenuButtonDown();
                    GM.Instance.Event(GameEventType.RACE, "Restart", "", 0f);
                    break;

                case "racemenu_stop_race":
                    OnMenuButtonDown();
                    GM.Instance.Event(GameEventType.RACE, "PlayerGaveUpRace", "", 0f);
                    // The give-up event is raised before Stop.
                    GM.Instance.Event(GameEventType.RACE, "Stop", "", 0f);
                    break;

                case "racemenu_mainmenu":
                    OnMenuButtonDown();
                    GM.Instance.ShowWindow("MainMenu", true);
                    break;

                case "racemenu_close":
                    OnMenuButtonDown();
                    break;
            }
        }

        private void OnMenuButtonDown()
        {
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);

            GM.Instance.Event(GameEventType.UI, "Hide", gameObject.name, 0f);
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Focus succeeds only if an element named "Resume" accepts it; otherwise the result is
            // FAIL.
            if (FocusManager.Instance.SetFocus("Resume"))
                return FindFocusResult.SUCCESS;

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            // Takes the nearest CanvasGroup on the button or its parents, so a button under a
            // nested CanvasGroup does not count as part of this menu.
            var cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return (cg != null && HasCanvasGroup(cg));
        }

        public bool HasObject(GameObject obj)
        {
            var cg = obj.GetComponentInParent<CanvasGroup>();
            return (cg != null && HasCanvasGroup(cg));
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return (canvasGroup == cg);
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
