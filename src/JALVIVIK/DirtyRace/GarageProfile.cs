/*
 * Presents the profile panel as a focus layer of its own, registering its canvas group with
 * FocusManager on every enable. FindFocus answers UNIMPLEMENTED instead of choosing a button.
 * GarageFocusHandler wires navigation between the buttons in buttonset and toggles missionBadge.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class GarageProfile : MonoBehaviour, IFocusHandler
    {
        private void Awake()
        {
            // The canvas group is cached once in Awake, before the first OnEnable registers the
            // layer.
            this.canvasGroup = base.transform.GetComponent<CanvasGroup>();
        }

        private void OnEnable()
        {
            FocusManager.Instance.RegisterCanvasGroupLayer(this, base.gameObject);
        }

        public FindFocusResult FindFocus(bool force)
        {
            return FindFocusResult.UNIMPLEMENTED;
        }

        public void EnableInteraction()
        {
            if (this.canvasGroup != null)
            {
                this.canvasGroup.interactable = true;
            }
        }

        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
        }

        public bool HasButton(UnityEngine.UI.Button button)
        {
            // Membership is decided by the nearest parent CanvasGroup being this panel's own
            // group.
            CanvasGroup componentInParent = button.gameObject.GetComponentInParent<CanvasGroup>();
            return !(componentInParent == null) && this.HasCanvasGroup(componentInParent);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup componentInParent = obj.GetComponentInParent<CanvasGroup>();
            return !(componentInParent == null) && this.HasCanvasGroup(componentInParent);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return this.canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return base.transform;
        }

        /// <summary>
        /// Rewired by GarageFocusHandler whenever visibility or interactability changes.
        /// </summary>
        public UnityEngine.UI.Button[] buttonset;

        public Image missionBadge;

        private CanvasGroup canvasGroup;
    }
}
