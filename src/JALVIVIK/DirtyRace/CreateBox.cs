/*
 * Acts as a focus layer for a box that holds an input field. While enabled it is registered with
 * FocusManager, and on enable it asks FocusManager to find focus. Its FindFocus focuses the first
 * InputField among its children and fails when there is none. Membership checks compare the
 * nearest CanvasGroup above a button or object with the box's own group, and interaction is
 * switched through that group.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CreateBox : MonoBehaviour,
        IFocusHandler
    {
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        private void OnEnable()
        {
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.FindFocus(null);
        }

        private void OnDisable()
        {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
        }

        public FindFocusResult FindFocus(bool force)
        {
            InputField input = transform.GetComponentInChildren<InputField>();
            if (input != null)
            {
                FocusManager.Instance.SetFocus(input.gameObject);
                return FindFocusResult.SUCCESS;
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

        /// <summary>
        /// Only the nearest CanvasGroup counts, so a control under a nested group reports false.
        /// </summary>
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
