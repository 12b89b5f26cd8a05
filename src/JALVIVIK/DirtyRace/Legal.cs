/*
 * Legal text panel. When enabled, it subscribes to UI events and the menu button, increments GM's
 * menu reference count, registers a focus layer, shows close and scroll hints and asks
 * FocusManager to find focus. Closing, by the menu button or a "legal_close" event, removes the
 * hints, unregisters the layer and raises a UI "Hide" event for "Legal". OnDisable undoes the
 * subscriptions and the count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class Legal : MonoBehaviour, IFocusHandler
	{
        private CanvasGroup canvasGroup;
		void Awake()
		{
            this.canvasGroup = this.transform.GetComponent<CanvasGroup>();
		}
		
		void OnEnable()
		{
			GM.OnUIEvent += new GM.GameEvent(ProcessUIEvent);
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			// Paired with the decrement in OnDisable, so the count stays balanced across each
			// enable and disable.
			GM.Instance.MenuRefCount ++;
            FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Legal, new Hint("common.hint.close", "UICancel"), new Hint("common.hint.scroll", "Scroll"));
            FocusManager.Instance.FindFocus();
        }
		
		void OnDisable()
		{
			GM.OnUIEvent -= new GM.GameEvent(ProcessUIEvent);
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
			GM.Instance.MenuRefCount --;
		}

		public void ProcessUIEvent(string eventName, string data)
		{
            if (eventName == "legal_close")
                OnMenuButtonDown();
		}

        /// <summary>
        /// Unsubscribing and decrementing the menu count are left to OnDisable, which runs when the
        /// panel is actually deactivated.
        /// </summary>
        private void OnMenuButtonDown()
        {
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);
            GM.Instance.Event(GameEventType.UI, "Hide", "Legal");
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Focus goes to the first Scrollbar among the active children in hierarchy order; the
            // result is FAIL if there is none.
            Scrollbar scroll = GetComponentInChildren<Scrollbar>();
            if (scroll != null)
            {
                FocusManager.Instance.SetFocus(scroll.gameObject);
                return FindFocusResult.SUCCESS;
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
