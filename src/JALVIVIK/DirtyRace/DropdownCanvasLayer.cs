/*
 * Makes an open dropdown list its own focus layer. On enable it registers a menu-button handler
 * that hides the owning CPDropdown and registers its canvas group with FocusManager. It also shows
 * select and prev/next hints and focuses the first usable toggle. WillClose removes these
 * registrations and hints; nothing here undoes them on disable, so it has to be called when the
 * list closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class DropdownCanvasLayer : MonoBehaviour,
        IFocusHandler
    {
        /// <summary>
        /// Not serialized, so code has to assign it before the menu button is pressed.
        /// </summary>
        [System.NonSerialized]
        public CPDropdown cpDropdown;

        CanvasGroup canvasGroup;

        private void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
            // Lets the list ignore the interactable, raycast and alpha settings of enclosing
            // canvas groups.
            canvasGroup.ignoreParentGroups = true;
        }

        private void OnEnable()
        {
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.BoxList,
                new Hint("common.hint.select", "UISubmit"),
                new Hint("common.hint.prev_next", "UpDown"));
            FocusManager.Instance.FindFocus(this);
        }

        public void WillClose()
        {
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
        }

        private void OnMenuButtonDown()
        {
            cpDropdown.Hide();
        }

        public FindFocusResult FindFocus(bool force)
        {
            Toggle[] objects = transform.GetComponentsInChildren<Toggle>();
            foreach (Toggle obj in objects)
            {
                // Toggles whose navigation is None, or that are inactive in the hierarchy, are
                // skipped. The first remaining one in hierarchy order gets focus.
                if (obj.navigation.mode != Navigation.Mode.None && obj.gameObject.activeInHierarchy)
                {
                    FocusManager.Instance.SetFocus(obj.gameObject);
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
            CanvasGroup group = button.gameObject.GetComponentInParent<CanvasGroup>();
            return group != null && HasCanvasGroup(group);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup group = obj.GetComponentInParent<CanvasGroup>();
            return group != null && HasCanvasGroup(group);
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
