/*
 * Row of icon buttons that joins the current focus layer instead of creating one and sets all its
 * buttons' interactability at once. When asked for focus, it gives FocusManager its first
 * interactable active child button. On enable, it reruns the focus search if this handler is on
 * the active layer and either nothing is focused or the focused object lies outside the active
 * layer.
 */
using UnityEngine.UI;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class MainIcons : MonoBehaviour, IFocusHandler
    {
        public Button[] buttonset;

        private CanvasGroup canvasGroup;

        void Awake()
        {
            this.canvasGroup = this.transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, this.gameObject);
            // if we have focus in current layer, but it's not in either of game mode or MainIcons
            // then it means we've just switched layers from some store to main icons. In that
            // case we want to refind focus, since we have to visit all the active interaction focus
            // handlers again.
            if (FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
            {
                GameObject focusedObject = FocusManager.Instance.GetFocusedItem();
                // In effect: nothing is focused, or the focused object lies outside the active
                // layer.
                if (focusedObject == null 
                    || (focusedObject != null  
                        && !FocusManager.Instance.GameObjectIsOnActiveLayer(focusedObject)))
                {
                    FocusManager.Instance.FindFocus();
                }
            }
        }


        /// <summary>
        /// This changes only interactability; the buttons stay active.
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
            // An inactive row reports DONOTCARE rather than FAIL.
            if (!base.gameObject.activeInHierarchy)
            {
                return FindFocusResult.DONOTCARE;
            }

            // Without includeInactive, this skips inactive buttons and searches the whole child
            // hierarchy, not just buttonset, in hierarchy order.
            Button[] buttons = base.gameObject.GetComponentsInChildren<Button>();
            if (buttons.Length > 0)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (buttons[i].interactable)
                    {
                        FocusManager.Instance.SetFocus(buttons[i].gameObject);
                        return FindFocusResult.SUCCESS;
                    }
                }
            }

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            // If there is no CanvasGroup on this object, these calls do nothing.
            if (canvasGroup != null)
                canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            if (canvasGroup != null)
                canvasGroup.interactable = false;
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
