/*
 * Shows a row of buttons and rebuilds their keyboard and gamepad navigation whenever the set of
 * interactable buttons changes. Each frame, Update packs every button's interactable flag into a
 * bit mask and calls UpdateNavigation only when that mask differs from the last one.
 * UpdateNavigation chains the interactable buttons left and right, skipping disabled ones. It
 * points their up link at a sell or mission-car button on carInfo, and links that button back down
 * to the interactable button nearest the middle of the row. The IFocusHandler members let the
 * focus manager give this panel focus and test whether a UI object lies under its CanvasGroup.
 */
using System;
using Rewired;
using JALVIVIK.Vehicle;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
    public class MainIconsParking : MonoBehaviour, IFocusHandler
    {
        /// <summary>
        /// Array order is the left-to-right order of the navigation chain, and an index also
        /// decides which button the zone above drops down to.
        /// </summary>
        public Button[] buttonset;
        /// <summary>
        /// Assigned from code rather than the inspector; while it is null, the buttons get no
        /// upward link.
        /// </summary>
        [System.NonSerialized]
        public NotepadCarInfo carInfo = null;

        private CanvasGroup canvasGroup;
        /// <summary>
        /// Holds the interactable bit mask from the last rebuild; -1 marks that no rebuild has
        /// happened yet.
        /// </summary>
        private int lastButtonsState = -1;

        void Awake()
        {
            this.canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.FindFocus();
            // Reset so the next Update rebuilds navigation, because interactable states may have
            // changed while the panel was disabled.
            lastButtonsState = -1;
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Focus goes to the first Button in hierarchy order among all children, which need not
            // be buttonset[0]; with no buttons the result is FAIL.
            Button[] buttons = gameObject.GetComponentsInChildren<Button>();
            if (buttons.Length != 0)
            {
                FocusManager.Instance.SetFocus(buttons[0].gameObject);
                return FindFocusResult.SUCCESS;
            }

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction ()
        {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        void Update()
        {
            // Example: with three buttons where only 0 and 2 are interactable, the mask is binary
            // 101, which is 5.
            int buttonsState = 0;
            for (int i = 0; i < buttonset.Length; ++i)
            {
                if (buttonset[i].interactable)
                    buttonsState |= (1 << i);
            }

            // Navigation is rewritten only when the mask changes, not on every frame.
            if (buttonsState != lastButtonsState)
            {
                lastButtonsState = buttonsState;
                UpdateNavigation();
            }
        }

        public void UpdateNavigation()
        {
            Selectable previousZoneButton = null;
            // The sell button takes priority over the mission-car button; a button only counts if
            // it is active in the hierarchy and interactable.
            if (carInfo != null)
            {
                if (carInfo.sellButton.gameObject.activeInHierarchy && carInfo.sellButton.interactable)
                    previousZoneButton = carInfo.sellButton;
                else if (carInfo.missionCarButton.gameObject.activeInHierarchy && carInfo.missionCarButton.interactable)
                    previousZoneButton = carInfo.missionCarButton;
            }

            Selectable previousButton = null;
            int selectOnDown = -1;

            // Example: with 5 buttons, middle is 2; if button 2 is disabled but 1 and 3 are
            // enabled, both lie at distance 1, and the strict < keeps the lower index, 1.
            int middle = buttonset.Length / 2;
            int minDistanceToMiddle = int.MaxValue;

            for (int i = 0; i < buttonset.Length; ++i)
            {
                UnityEngine.UI.Navigation navigation = buttonset[i].navigation;
                // Navigation is a struct, so this modifies a copy that is written back after the
                // branch.
                navigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;

                if (buttonset[i].interactable)
                {
                    int distance = Mathf.Abs(middle - i);
                    if (distance < minDistanceToMiddle)
                    {
                        selectOnDown = i;
                        minDistanceToMiddle = distance;
                    }

                    Selectable nextButton = FindSelectableOnRight(i);

                    navigation.selectOnUp = previousZoneButton;
                    // previousButton is the last interactable button seen, so left links skip
                    // disabled buttons, and the first interactable button gets no left link.
                    navigation.selectOnLeft = previousButton;
                    navigation.selectOnRight = nextButton;
                    previousButton = buttonset[i];
                }
                else
                {
                    // Disabled buttons lose their up, left and right links; their selectOnDown is
                    // left untouched.
                    navigation.selectOnUp = null;
                    navigation.selectOnLeft = null;
                    navigation.selectOnRight = null;
                }

                buttonset[i].navigation = navigation;
            }

            // When no button is interactable, the zone button's existing down link is kept.
            if (selectOnDown != -1 && previousZoneButton != null)
            {
                UnityEngine.UI.Navigation navigation = previousZoneButton.navigation;
                navigation.selectOnDown = buttonset[selectOnDown];
                previousZoneButton.navigation = navigation;
            }
        }

        /// <summary>
        /// Returns the next interactable button after index, or null at the right end of the row.
        /// </summary>
        private Selectable FindSelectableOnRight(int index)
        {
            for (int i = index + 1; i < buttonset.Length; ++i)
            {
                if (buttonset[i].interactable)
                    return buttonset[i];
            }
            return null;
        }

        public bool HasButton(Button button)
        {
            // The button belongs to this panel only if its nearest CanvasGroup, searching itself
            // and then its parents, is this panel's own group; a nested group makes the result
            // false.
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
            if(cg == null)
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
