/*
 * Registers this overlay as a focus layer while it is enabled, and shows a polling hint bar
 * whenever pollingHint is assigned. Disabling it unregisters the layer and clears all hints. It
 * offers no focus target of its own. Its membership checks accept only objects whose nearest
 * CanvasGroup is the overlay's own group.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
    public class PollingOverlay : MonoBehaviour, IFocusHandler {

        private CanvasGroup canvasGroup;
        private string _pollingHint;
        public string pollingHint {
            // Write-only. A non-null value shows the hints at once; null is stored without
            // changing the hints on screen.
            set {
                _pollingHint = value;
                if (_pollingHint != null) {
                    ShowHint();
                }
            }
        }

        private void Awake() {
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        private void OnEnable() {
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
        }

        private void OnDisable() {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.RemoveHints();
        }

        /// <summary>
        /// The stored hint text gets "any key" as its second value, and the cancel hint gets
        /// "Menu", in a horizontal bar at the bottom right.
        /// </summary>
        private void ShowHint() {
            FocusManager.Instance.ShowHints(
                Hint.Origin.BottomRight,
                Hint.Orientation.Horizontal,
                HintID.Polling,
                new Hint(_pollingHint, "any key"),
                new Hint("common.hint.cancel", "Menu")
                );
        }

        /// <summary>
        /// Always reports UNIMPLEMENTED, so callers get no focus target from this layer.
        /// </summary>
        public FindFocusResult FindFocus(bool force) {
            return FindFocusResult.UNIMPLEMENTED;
        }

        public void EnableInteraction() {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction() {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button) {
            // The search starts at the button itself and goes upward. A button under a nested
            // CanvasGroup therefore does not count as part of this overlay.
            CanvasGroup containingCanvasGroup = button.gameObject.GetComponentInParent<CanvasGroup>();
            return containingCanvasGroup != null && HasCanvasGroup(containingCanvasGroup);
        }

        public bool HasObject(GameObject obj) {
            CanvasGroup containingCanvasGroup = obj.GetComponentInParent<CanvasGroup>();
            return containingCanvasGroup != null && HasCanvasGroup(containingCanvasGroup);
        }

        public bool HasCanvasGroup(CanvasGroup cg) {
            return canvasGroup == cg;
        }

        public Transform GetTransform() {
            return transform;
        }
    }
}
