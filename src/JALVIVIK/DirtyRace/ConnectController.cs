/*
 * Shows a "press to continue" overlay. It splits a localized prompt around a "[press_something]"
 * placeholder, lays the text pieces and an icon out as a centered row, and closes on submit. While
 * shown, it owns a focus layer and pauses the game if it was running, resuming on close only if it
 * did the pausing itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace JALVIVIK.DirtyRace
{
    public class ConnectController : MonoBehaviour, IFocusHandler {

        public Text[] labels;
        public Image icon;

        private CanvasGroup canvasGroup;
        private bool forcedPause = false;

        private string[] splits;

        private Player playerInput;

        private void Awake()
        {
            playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);

            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            string controlText = "common.controls.press_to_continue".i18n();
            // Wrapping the placeholder in '|' makes it its own split piece; for example, "Press
            // [press_something] now" gives "Press ", "[press_something]", " now". A leading
            // placeholder yields an empty first piece, which still uses a label.
            controlText = controlText.Replace("[press_something]", "|[press_something]|");
            splits = controlText.Split("|");

            UpdateLabels();

            FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);

            // A timeScale above zero means play is running. forcedPause records that this overlay
            // paused it, so Close resumes only what it stopped.
            if (Time.timeScale > 0f)
            {
                forcedPause = true;
                GM.Instance.Pause();
            }
            else
            {
                forcedPause = false;
            }
        }

        void Update() {
            // Layout is redone every frame, so text or size changes appear without reopening.
            UpdateLabels();

            if (playerInput.GetButtonDown(UIKeyCodes.UISubmit.GetString()))
            {
                Close();
            }
        }

        void Close() {
            if (forcedPause) GM.Instance.Play();
            forcedPause = false;

            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);
            GM.Instance.DestroyUI(this.name);
        }

        public FindFocusResult FindFocus(bool force)
        {
            return FindFocusResult.UNIMPLEMENTED;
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
            if (cg != null && HasCanvasGroup(cg))
            {
                return true;
            }
            return false;
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            if (cg != null && HasCanvasGroup(cg))
            {
                return true;
            }
            return false;
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return (this.canvasGroup == cg);
        }

        public Transform GetTransform()
        {
            return transform;
        }

        void UpdateLabels()
        {
            int index = 0;
            float totalWidth = 0f;
            // The first pass sizes each label to its preferred width, rounded up, and sums those
            // widths with the icon's width. labels needs at least one entry per non-placeholder
            // piece.
            for (int i = 0; i < splits.Length; i++)
            {
                if (splits[i] == "[press_something]")
                {
                    totalWidth += icon.rectTransform.sizeDelta.x;
                }
                else
                {
                    labels[index].text = splits[i];
                    float width = Mathf.Ceil(labels[index].preferredWidth);
                    labels[index].rectTransform.sizeDelta = new Vector2(width, 100f);
                    totalWidth += width;
                    index++;
                }
            }

            index = 0;
            // The second pass places pieces left to right, starting at 1280 minus half the total,
            // so the row is centered on x 1280. For example, a total of 560 starts at x 1000.
            float xPos = 1280f - (totalWidth / 2f);
            for (int i = 0; i < splits.Length; i++)
            {
                if (splits[i] == "[press_something]")
                {
                    icon.rectTransform.anchoredPosition = new Vector2(xPos, 0f);
                    xPos += icon.rectTransform.sizeDelta.x;
                }
                else
                {
                    labels[index].rectTransform.anchoredPosition = new Vector2(xPos, 0f);
                    xPos += labels[index].rectTransform.sizeDelta.x;
                    index++;
                }
            }
        }
    }
}
