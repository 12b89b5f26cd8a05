/*
 * Lets FocusManager treat this panel as a canvas-group layer: it registers on enable, requests
 * focus, and unregisters on disable. FindFocus focuses the child button named WashButtonPay. On
 * every disable it then raises a UI game event named servicepanel_closed with empty data through
 * GM. As in the other panels, ownership of a button or object is judged by its nearest CanvasGroup
 * matching the one cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class AdjustPanelWash : MonoBehaviour, IFocusHandler
	{
        CanvasGroup canvasGroup;

        void Awake()
		{
            // Set before OnEnable runs; the interaction toggles depend on a CanvasGroup on this
            // object.
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
		{
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);

            FocusManager.Instance.FindFocus(this);
        }

        private void OnDisable()
        {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);

            // Sent after the layer is unregistered, on any disable, including destruction while
            // active.
            GM.Instance.Event(GameEventType.UI,
                              "servicepanel_closed",
                              "",
                              0.01f);
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Only active children are searched; the first WashButtonPay in hierarchy order wins,
            // else FAIL.
            Button[] buttons = GetComponentsInChildren<Button>();

            foreach (Button b in buttons)
            {
                if (b.name == "WashButtonPay")
                {
                    FocusManager.Instance.SetFocus(b.gameObject);
                    return FindFocusResult.SUCCESS;
                }
            }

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
            CanvasGroup thisCanvasGroup = button.gameObject.GetComponentInParent<CanvasGroup>();

            if (thisCanvasGroup == null)
                return false;

            return HasCanvasGroup(thisCanvasGroup);
        }

        public bool HasObject(GameObject obj)
        {
            // Lookup starts at obj itself, so the innermost CanvasGroup decides membership.
            CanvasGroup objCanvasGroup = obj.GetComponentInParent<CanvasGroup>();

            if (objCanvasGroup == null)
                return false;

            return HasCanvasGroup(objCanvasGroup);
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
