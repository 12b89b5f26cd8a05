/*
 * While enabled, subscribes to UI events and the menu button, raises GM.Instance.MenuRefCount, and
 * becomes a focus layer showing a Cancel hint. The "help_close" event or the menu button leaves
 * that focus layer, removes the hints and sends a UI "Hide" event for "Help". OnDisable undoes the
 * subscriptions and the count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class Help : MonoBehaviour, IFocusHandler
	{
		CanvasGroup canvasGroup;

		void Awake()
		{
			canvasGroup = transform.GetComponent<CanvasGroup>();
		}

		void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			// Paired with the decrement in OnDisable, so the count stays balanced across each
			// enable and disable.
			GM.Instance.MenuRefCount++;
			FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
			FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Cancel);
		}

		void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
			GM.Instance.MenuRefCount--;
		}

		void ProcessUIEvent(string eventName, string data)
		{
			if (eventName == "help_close")
			{
				OnMenuButtonDown();
			}
		}

		void OnMenuButtonDown()
		{
			// The focus layer and hints are cleared here rather than in OnDisable.
			FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
			FocusManager.Instance.RemoveHints();
			GM.Instance.Event(GameEventType.UI, "Hide", "Help");
		}

		public FindFocusResult FindFocus(bool force)
		{
			// Reports UNIMPLEMENTED instead of choosing a button to focus.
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

		public bool HasButton(Button button)
		{
			CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
			return cg != null && HasCanvasGroup(cg) ;
		}

		public bool HasObject(GameObject obj)
		{
			CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
			return cg != null && HasCanvasGroup(cg);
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
