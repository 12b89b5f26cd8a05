/*
 * Row of home-screen icon buttons paired with HomeUI's row. Each frame it packs the interactable
 * flags into a bitmask, and when the mask changes it rebuilds explicit left/right links that skip
 * non-interactable buttons and point up to HomeUI's first interactable button. It joins the active
 * focus layer on enable rather than creating one. When asked for focus, it offers FocusManager its
 * first usable child button.
 */
using UnityEngine.UI;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class MainIconsHome : MonoBehaviour, IFocusHandler
    {
        public Button[] buttonset;
        /// <summary>
        /// Source of the up-navigation target; it must be assigned, because
        /// UpdateHorizontalNavigation calls into it for each interactable button.
        /// </summary>
        public HomeUI homeUI;

        private CanvasGroup canvasGroup;
        private int lastButtonsState = -1;

        void Awake()
        {
            this.canvasGroup = this.transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, this.gameObject);
            // Forces a navigation rebuild on the next Update, since -1 matches only a mask with
            // all 32 bits set.
            lastButtonsState = -1;
        }

        void Update()
        {
            // Bit i stands for button i being interactable; for example, buttons 1 and 3 alone
            // give 2 + 8 = 10. Changes made by SetIconVisibility show up here on the next frame.
            int currentButtonsState = 0;
            for (int i = 0; i < buttonset.Length; ++i)
            {
                if (buttonset[i].interactable)
                {
                    // add bit i
                    currentButtonsState |= 1 << i;
                }
            }
            if (currentButtonsState != lastButtonsState)
            {
                lastButtonsState = currentButtonsState;
                UpdateHorizontalNavigation();
            }
            return;
        }

        public void UpdateHorizontalNavigation()
        {
            Selectable leftNeighbor = null, rightNeighbor = null;
            int centerIndex = buttonset.Length / 2;
            int minDistance = int.MaxValue;

            // Example with buttons A, B and C where B is not interactable: A gets left null and
            // right C, B gets both links cleared, and C gets left A and right null.
            for (int i = 0; i < buttonset.Length; i++)
            {
                Navigation newNav = buttonset[i].navigation;
                newNav.mode = Navigation.Mode.Explicit;
                if (buttonset[i].interactable)
                {
                    int distance = Mathf.Abs(centerIndex - i);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                    }

                    rightNeighbor = FindSelectableOnRight(i);
                    newNav.selectOnLeft = leftNeighbor;
                    newNav.selectOnRight = rightNeighbor;
                    // HomeUI's links point down to this row's leftmost interactable button, so up
                    // and down move between the two rows.
                    newNav.selectOnUp = homeUI.GetNavigationTarget();

                    leftNeighbor = buttonset[i];
                }
                else
                {
                    // If button is inactive, we don't need a new left or right neighbour, but we also need to make sure navigation Mode
                    // is stil set to explicit.
                    newNav.selectOnLeft = null;
                    newNav.selectOnRight = null;
                }
                // Non-interactable buttons keep their previous up link, because only left and
                // right are cleared. Navigation is a struct, so the copy must be written back.
                buttonset[i].navigation = newNav;
            }
        }

        private Selectable FindSelectableOnRight(int index)
        {
            for (int i = index + 1; i < buttonset.Length; ++i)
            {
                if (buttonset[i].interactable)
                {
                    return buttonset[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Leftmost interactable button, or null if there is none; HomeUI uses it as its down
        /// target.
        /// </summary>
        public Selectable GetNavigationTarget()
        {
            for (int i = 0; i < buttonset.Length; ++i)
            {
                if (buttonset[i].interactable)
                    return buttonset[i];
            }
            return null;
        }

        /// <summary>
        /// Changing interactability here changes the mask, so navigation is rebuilt on the
        /// following Update.
        /// </summary>
        public void SetIconVisibility(bool status)
        {
            foreach(Button b in buttonset)
            {
                b.interactable = status;
            }
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Unlike GetNavigationTarget, this searches all active child buttons in hierarchy
            // order and also skips any whose navigation mode is None.
            Button[] buttons = base.gameObject.GetComponentsInChildren<Button>();
            if (buttons.Length > 0)
            {
                foreach (Button b in buttons)
                {
                    if (b.gameObject.activeInHierarchy && b.interactable)
                    {
                        if (b.navigation.mode != Navigation.Mode.None)
                        {
                            FocusManager.Instance.SetFocus(b.gameObject);
                            return FindFocusResult.SUCCESS;
                        }
                    }
                }
            }

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
        }

        /// <summary>
        /// A button belongs to this handler when the nearest CanvasGroup on or above it is this
        /// one.
        /// </summary>
        public bool HasButton(Button button)
        {
            CanvasGroup foundCG = button.gameObject.GetComponentInParent<CanvasGroup>();
            if (foundCG != null)
            {
                return HasCanvasGroup(foundCG);
            }
            return false;
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup foundCG = obj.GetComponentInParent<CanvasGroup>();
            if (foundCG != null)
            {
                return HasCanvasGroup(foundCG);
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
    }

}
