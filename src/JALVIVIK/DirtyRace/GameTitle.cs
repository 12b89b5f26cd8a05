/*
 * Manages a title screen with two canvas groups, a start panel and a sign-in panel, and shows one
 * at a time. Both groups are registered with FocusManager as a single focus layer. Awake shows the
 * sign-in panel; the first Update then finds the start panel inactive, raises a "LoggedIn" UI
 * event and switches to the start panel. Focus goes to StartButton or OkButton by name, depending
 * on which panel is live, and the "gametitle_start" event clears focus and emits "Next".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace {
    public class GameTitle : MonoBehaviour, IFocusHandler {
        public CanvasGroup startGroup;
        public CanvasGroup signinGroup;
        /// <summary>
        /// Both groups are added in Awake; the interaction toggles and HasCanvasGroup act on every
        /// entry.
        /// </summary>
        private List<CanvasGroup> canvasGroups = new List<CanvasGroup>();

        void Awake() {
            canvasGroups.Add(startGroup);
            canvasGroups.Add(signinGroup);

            bool usingCPOnline = false;
            startGroup.gameObject.SetActive(usingCPOnline);
            signinGroup.gameObject.SetActive(!usingCPOnline);

            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
        }

        void OnEnable() {
            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable() {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void Update() {
            // Recovers focus whenever nothing is focused.
            if (FocusManager.Instance.GetFocusedItem() == null) {
                FocusManager.Instance.FindFocus(this);
            }

            bool usingCPOnline = true;
            // Switches when the start panel's state differs from the wanted one or when both
            // panels are hidden. After the switch the start panel is active, so this stays quiet
            // until the start panel is hidden again.
            if (startGroup.gameObject.activeInHierarchy != usingCPOnline || (!startGroup.gameObject.activeInHierarchy && !signinGroup.gameObject.activeInHierarchy)) {
                GM.Instance.Event(GameEventType.UI, "LoggedIn");
                startGroup.gameObject.SetActive(usingCPOnline);
                signinGroup.gameObject.SetActive(!usingCPOnline);
                FocusManager.Instance.FindFocus(this);
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "gametitle_start")
            {
                FocusManager.Instance.Cleanup();
                GM.Instance.Event(GameEventType.UI, "Next");
            }
        }

        public FindFocusResult FindFocus(bool force)
        {
            if (startGroup.gameObject.activeInHierarchy)
            {
                // SetFocus by name returns whether it succeeded; a failure falls through to FAIL.
                if (FocusManager.Instance.SetFocus("StartButton"))
                    return FindFocusResult.SUCCESS;
            }
            else
            {
                if (FocusManager.Instance.SetFocus("OkButton"))
                    return FindFocusResult.SUCCESS;
            }

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            for (int i = 0; i < canvasGroups.Count; i++)
            {
                canvasGroups[i].interactable = true;
            }
        }

        public void DisableInteraction()
        {
            for (int i = 0; i < canvasGroups.Count; i++)
            {
                canvasGroups[i].interactable = false;
            }
        }

        public bool HasButton(Button button)
        {
            // The nearest CanvasGroup at or above the button must be one of the two panels.
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
        }
        public bool HasCanvasGroup(CanvasGroup cg)
        {
            // A linear scan that checks the start panel first, then the sign-in panel.
            for (int i = 0; i < canvasGroups.Count; i++)
            {
                if (canvasGroups[i] == cg) return true;
            }
            return false;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
