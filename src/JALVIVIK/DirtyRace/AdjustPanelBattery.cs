/*
 * Battery adjust panel acting as a focus layer: enabling registers it and requests focus, which
 * goes to its child "ButtonPlus" button; disabling unregisters it. The CanvasGroup found in Awake
 * is the one whose interactable flag is switched and compared against.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class AdjustPanelBattery : MonoBehaviour, IFocusHandler
	{
		private CanvasGroup canvasGroup;

		void Awake()
		{
			canvasGroup = transform.GetComponent<CanvasGroup>();
		}

		void OnEnable()
		{
			FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
			FocusManager.Instance.FindFocus(this);
		}

		void OnDisable()
		{
			FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
		}

		public FindFocusResult FindFocus(bool force)
		{
			// The first button named "ButtonPlus" in the hierarchy receives focus; without one,
			// FAIL is returned.
			var buttons = GetComponentsInChildren<Button>();
			foreach (var button in buttons)
			{
				if (button.name == "ButtonPlus")
				{
					FocusManager.Instance.SetFocus(button.gameObject);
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
			// Buttons in a nested CanvasGroup are not counted as part of this panel.
			CanvasGroup parent = button.gameObject.GetComponentInParent<CanvasGroup>();
			return (parent != null ? HasCanvasGroup(parent) : false);
        }

		public bool HasObject(GameObject obj)
		{
			CanvasGroup parent = obj.GetComponentInParent<CanvasGroup>();
			return (parent != null ? HasCanvasGroup(parent) : false);
		}

		public bool HasCanvasGroup(CanvasGroup cg)
		{
			return (canvasGroup == cg);
		}

		public Transform GetTransform()
		{
			return transform;
		}
	}
}
