/*
 * Runs a modal question box with one or two answers. Init translates message IDs, while
 * InitLocalized takes ready text; with no second answer, the second button is hidden and the first
 * moved to x 0. While enabled, the popup is a focus layer with submit and cancel hints, and the
 * menu button or a popup_close UI event counts as an answer. Every answer path removes the hints,
 * unregisters the focus layer, raises a UI event carrying the message and the chosen answer, then
 * asks GM.Instance to hide the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
    public class Popup : MonoBehaviour, IFocusHandler {
        public Text title;
        public Text text;
        public Text answer1;
        public Text answer2;

        public GameObject answer2_object;
        public RectTransform answer1_rt;

        private CanvasGroup canvasGroup;

        /// <summary>
        /// These values travel in the UI event raised on answering. After InitLocalized they hold
        /// translated text rather than IDs.
        /// </summary>
        private String text_id;
        private String answer1_id;
        private String answer2_id;

        private void Awake() {
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        private void Start() {
        }

        private void OnEnable() {
            GM.OnUIEvent += ProcessUIEvent;

            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
        }

        /// <summary>
        /// The focus layer is not unregistered here, because each answer handler does that before
        /// hiding.
        /// </summary>
        private void OnDisable() {
            GM.OnUIEvent -= ProcessUIEvent;

            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
        }

        public void Init(String title_id, String _text_id, String _answer1_id, String _answer2_id = null) {
            text_id = _text_id;
            answer1_id = _answer1_id;
            answer2_id = _answer2_id;

            title.text = title_id.i18n();
            text.text = text_id.i18n();
            answer1.text = answer1_id.i18n();

            // With no second answer, the first button's anchored x becomes 0 and its y is kept, so
            // it stands alone.
            if (!String.IsNullOrEmpty(_answer2_id)) {
                answer2.text = answer2_id.i18n();
            } else {
                answer2_object.SetActive(false);
                answer1_rt.anchoredPosition = new Vector2(0, answer1_rt.anchoredPosition.y);
            }
        }

        public void InitLocalized(String title_localized, String text_localized, String answer1_localized, String answer2_localized) {
            text_id = text_localized;
            answer1_id = answer1_localized;
            answer2_id = answer2_localized;

            title.text = title_localized;
            text.text = text_localized;
            answer1.text = answer1_localized;

            // Same layout rule as Init, applied to text that is already localized.
            if (!String.IsNullOrEmpty(answer2_localized)) {
                answer2.text = answer2_localized;
            } else {
                answer2_object.SetActive(false);
                answer1_rt.anchoredPosition = new Vector2(0, answer1_rt.anchoredPosition.y);
            }
        }

        public void OnAnswer1Click() {
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);

            // Listeners receive text_id as the question and answer1_id as the reply.
            GM.Instance.Event(GameEventType.UI, text_id, answer1_id);
            GM.Instance.HidePopup();
        }

        public void OnAnswer2Click() {
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);

            GM.Instance.Event(GameEventType.UI, text_id, answer2_id);
            GM.Instance.HidePopup();
        }

        private void OnMenuButtonDown() {
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);

            // "MenuButton" fills the answer slot when the popup is dismissed without choosing an
            // answer.
            GM.Instance.Event(GameEventType.UI, text_id, "MenuButton");
            GM.Instance.HidePopup();
        }

        private void ProcessUIEvent(string eventName, string data) {
            // A popup_close UI event dismisses the popup exactly as the menu button does.
            if (eventName == "popup_close") {
                OnMenuButtonDown();
            }
        }

        public FindFocusResult FindFocus(bool force) {
            // GetComponentsInChildren without includeInactive skips inactive buttons, so a hidden
            // second answer is never picked. Focus goes to the first active button in hierarchy
            // order.
            var buttons = transform.GetComponentsInChildren<Button>();

            if (buttons.Length > 0) {
                FocusManager.Instance.SetFocus(buttons[0].gameObject);
                return FindFocusResult.SUCCESS;
            }
            return FindFocusResult.FAIL;
        }

        public void EnableInteraction() {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction() {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button) {
            // Counts a button only when its nearest CanvasGroup, searched from the button upward,
            // is this popup's own group. Buttons under a nested CanvasGroup do not count.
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
