/*
 * A UI screen that, while enabled, registers itself with FocusManager as a canvas-group layer and
 * shows a Continue hint at the bottom right. Close removes the hints, unregisters the layer and
 * destroys the GameObject. Its focus queries compare the nearest CanvasGroup of a button or object
 * against the one cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class RevheadScreen : MonoBehaviour, IFocusHandler
	{

		CanvasGroup canvasGroup;

		void Awake()
		{
			// Needs a CanvasGroup on this same GameObject, because EnableInteraction and
			// DisableInteraction use it without a check.
			canvasGroup = transform.GetComponent<CanvasGroup>();

		}

		void OnEnable()
		{
			FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);
			FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Continue);
		}

		public void Close()
		{
			FocusManager.Instance.RemoveHints();
			FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);
			Object.Destroy(this.gameObject);
		}

		public FindFocusResult FindFocus(bool force) {
			// Returns UNIMPLEMENTED whatever the value of force.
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

		public bool HasButton(Button button) {
			// GetComponentInParent finds the nearest group on the object or its ancestors. A
			// button under a nested CanvasGroup inside this screen therefore reports false.
			var buttonCanvasGroup = button.gameObject.GetComponentInParent<CanvasGroup>();
			return buttonCanvasGroup != null && HasCanvasGroup(buttonCanvasGroup);
		}

		public bool HasObject(GameObject obj) {
			var objCanvasGroup = obj.GetComponentInParent<CanvasGroup>();
			return objCanvasGroup != null && HasCanvasGroup(objCanvasGroup);
		}

		public bool HasCanvasGroup(CanvasGroup cg) {
			return canvasGroup == cg;
		}

		public Transform GetTransform() {
			return transform;
		}

	} //class	
} //ns
