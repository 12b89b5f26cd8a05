/*
 * Keeps explicit left/right navigation among a row of buttons and rebuilds the links whenever the
 * set of interactable buttons changes. It also tells FocusManager whether a control belongs to its
 * CanvasGroup. Enabling registers the object as a focus layer with FocusManager, and disabling
 * unregisters it. Update packs the interactable flags into a bitmask and reruns
 * UpdateHorizontalNavigation only when the mask differs. Down navigation targets MainIconsHome's
 * first interactable button, whose up links point back to this row.
 */
using UnityEngine.UI;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class HomeUI : MonoBehaviour, IFocusHandler
    {
        public MainIconsHome mainIcons;
        public Button[] buttonset;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Bitmask of interactable buttons as of the last navigation rebuild.
        /// </summary>
        private int lastButtonsState = -1;

        void Awake()
        {
            this.canvasGroup = this.transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);
            // Resetting forces a rebuild on the next Update, since a mask built from fewer than 32
            // buttons is never -1.
            lastButtonsState = -1;
        }

        void OnDisable()
        {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);
        }

        void Update()
        {
            int currentButtonsState = 0;
            // Bit i is set when button i is interactable; for example, buttons 0 and 2
            // interactable give binary 101, which is 5.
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

            // Walks left to right. It carries the previous interactable button as the left link
            // and looks ahead for the next one as the right link, so non-interactable buttons are
            // skipped. With buttons A, B (off) and C, A links right to C and C links left to A.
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
                    // Read for each button at rebuild time, so it reflects MainIconsHome's state
                    // at that moment; it is null when none of those buttons is interactable.
                    newNav.selectOnDown = mainIcons.GetNavigationTarget();

                    leftNeighbor = buttonset[i];
                }
                else
                {
                    // If button is inactive, we don't need a new left or right neighbour, but we also need to make sure navigation Mode
                    // is stil set to explicit.
                    newNav.selectOnLeft = null;
                    newNav.selectOnRight = null;
                }
                // Navigation is a struct, so the modified copy must be assigned back for it to
                // take effect.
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
        /// Entry point for the other row's navigation into this one: the leftmost interactable
        /// button, or null if there is none.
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

        public FindFocusResult FindFocus(bool force)
        {
            // This handler never picks a focus target itself.
            return FindFocusResult.UNIMPLEMENTED;
        }

        public void EnableInteraction()
        {
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            // Membership is judged by the nearest CanvasGroup on or above the button, so a button
            // under a nested CanvasGroup does not count as part of this handler.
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
