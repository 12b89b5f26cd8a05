/*
 * Freeride pause menu. While enabled, it listens to GM UI events, claims the menu button, raises
 * GM's menu count, registers itself as a focus layer and focuses "Garage". Each freeride_* event
 * closes the menu through OnMenuButtonDown, then asks GM to show the garage, options, store or
 * help. Answers to the quit popup either save and quit or hide the popup. OnDisable undoes the
 * subscriptions and the count and restores the profile's SFX volume. The focus-handler members tie
 * interaction and membership to this object's own CanvasGroup.
 */
namespace JALVIVIK.DirtyRace {
    using UnityEngine;
    using UnityEngine.UI;

    public class FreerideMenu : MonoBehaviour, IFocusHandler {

        private CanvasGroup canvasGroup;

        private void Awake() {
            // Cached once; EnableInteraction, DisableInteraction and HasCanvasGroup all rely on
            // it.
            this.canvasGroup = this.transform.GetComponent<CanvasGroup>();
        }

        private void OnEnable() {
            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(this.OnMenuButtonDown);
            // Balanced by the decrement in OnDisable.
            ++GM.Instance.MenuRefCount;

            FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
            FocusManager.Instance.FindFocus(this);
        }

        private void OnDisable() {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(this.OnMenuButtonDown);
            --GM.Instance.MenuRefCount;
            // Puts the SFX volume back to the profile setting when the menu closes.
            AudioManager.Instance.ChangeSfxVolume(Profile.sfxVolume);
        }

        public void ProcessUIEvent(string eventName, string data) {
            // The quit popup is checked separately, so its answers are handled before and
            // independently of the freeride events.
            if (eventName == "common.quit.text") {
                if (data == "common.quit.yes") {
                    Profile.Instance.Save();
                    Application.Quit();
                }
                else if (data == "common.quit.no" || data == "MenuButton") {
                    GM.Instance.HidePopup();
                }
            }

            if (eventName == "freeride_garage") {
                // The menu closes first (hints removed, focus layer released, hide requested),
                // then the destination is requested.
                this.OnMenuButtonDown();
                GM.Instance.Event(GameEventType.UI, "GoGarage", "", 0);
            }
            else if (eventName == "freeride_options") {
                this.OnMenuButtonDown();
                GM.Instance.Event(GameEventType.UI, "Show", "Options", 0);
            }
            else if (eventName == "freeride_store") {
                this.OnMenuButtonDown();
                GM.Instance.Event(GameEventType.UI, "Show", "Store", 0);
            }
            else if (eventName == "freeride_help") {
                this.OnMenuButtonDown();
                GM.Instance.Event(GameEventType.UI, "Show", "Help", 0);
            }
            else if (eventName == "freeride_close") {
                this.OnMenuButtonDown();
            }
        }

        private void OnMenuButtonDown() {
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);
            GM.Instance.Event(GameEventType.UI, "Hide", "FreerideMenu", 0f);
        }

        public FindFocusResult FindFocus(bool force) {
            // Succeeds only if the element named "Garage" accepts focus.
            if (FocusManager.Instance.SetFocus("Garage")) {
                return FindFocusResult.SUCCESS;
            }

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction() {
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction() {
            this.canvasGroup.interactable = false;
        }

        public bool HasButton(Button button) {
            // A button belongs to this menu only if its nearest CanvasGroup, the button's own
            // included, is this menu's group. A nested group makes it foreign.
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg != null && this.HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj) {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return cg != null && this.HasCanvasGroup(cg);
        }

        public bool HasCanvasGroup(CanvasGroup cg) {
            return this.canvasGroup == cg;
        }

        public Transform GetTransform() {
            return this.transform;
        }
    }
}
