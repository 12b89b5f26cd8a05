/*
 * Runs a menu panel driven by UI event strings. While the panel is enabled, it listens to GM UI
 * events, registers its close handler with GM, raises GM.MenuRefCount, becomes a focus layer and
 * shows submit/cancel hints. OnDisable reverses the subscription, the handler and the count, and
 * reactivates the player. Each option closes the menu through OnMenuButtonDown and then asks GM to
 * show another screen. Quitting instead raises a confirmation popup, whose answer returns as a
 * "common.quit.text" event.
 */
using Rewired;
using JALVIVIK.Vehicle;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
    public class MainMenu : MonoBehaviour, IFocusHandler
    {
        private CanvasGroup canvasGroup;

        void Awake()
        {
            this.canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;

            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            // Each enable raises the count and the matching OnDisable lowers it, so the count
            // tracks how many of these menus are open.
            GM.Instance.MenuRefCount++;

            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;

            // Guarded because there may be no game controller or player when the menu is disabled.
            if (GM.Instance.gameController != null && GM.Instance.gameController.player != null)
            {
                GM.Instance.gameController.player.IsActive = true;
            }

            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount--;
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                // Each screen-opening case first closes this menu, then asks for the target
                // screen.
                case "mainmenu_store":
                    OnMenuButtonDown();
                    GM.Instance.Event(GameEventType.UI, "Show", "Store");
                    break;
                case "mainmenu_options":
                    OnMenuButtonDown();
                    GM.Instance.Event(GameEventType.UI, "Show", "Options");
                    break;
                case "mainmenu_help":
                    OnMenuButtonDown();
                    GM.Instance.Event(GameEventType.UI, "Show", "Help");
                    break;
                case "mainmenu_about":
                    OnMenuButtonDown();
                    GM.Instance.Event(GameEventType.UI, "Show", "About");
                    break;
                case "mainmenu_quit":
                    // Quit leaves the menu open; the popup's answer is handled below.
                    GM.Instance.Event(GameEventType.UI, "Popup", "Quit");
                    break;
                case "mainmenu_close":
                    OnMenuButtonDown();
                    break;
            }

            // Checked outside the switch because the popup reports under its own event name, with
            // the chosen answer in data.
            if (eventName == "common.quit.text")
            {
                if (data == "common.quit.yes")
                {
                    // The overlay is created and the profile saved before Application.Quit is
                    // called.
                    GM.Instance.CreateUI("QuitOverlay", 1001, true);
                    Profile.Instance.Save();
                    Application.Quit();
                }
                else if (data == "common.quit.no" || data == "MenuButton")
                {
                    GM.Instance.HidePopup();
                }
            }
        }

        private void OnMenuButtonDown()
        {
            // This only drops focus and hints and raises a Hide event; the panel's OnDisable
            // cleanup runs once the receiver of that event disables it.
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.RemoveHints();
            GM.Instance.Event(GameEventType.UI, "Hide", "MainMenu");
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Focus is requested by object name; the result is FAIL when SetFocus reports false.
            if (FocusManager.Instance.SetFocus("Options"))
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
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            if (cg == null)
            {
                return false;
            }

            return HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            if (cg == null)
            {
                return false;
            }

            return HasCanvasGroup(cg);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return this.canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
