/*
 * Runs the about screen: Start fills in the version text and the credits, and while the object is
 * enabled it listens for UI events, takes a menu-button handler and a menu reference, and pushes
 * itself as a focus layer with hints. Closing, whether by the menu button or by the close or legal
 * UI events, pops the focus layer, removes the hints and raises a UI "Hide" event for "About".
 * OnDisable undoes the event subscription, the handler and the reference count that OnEnable
 * added.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JALVIVIK.Avatar;

namespace JALVIVIK.DirtyRace
{
	public class About : MonoBehaviour, IFocusHandler
    {
		public Text versionNumber;
		public LocalizedText credits;
		private CanvasGroup canvasGroup;

		void Awake()
		{
			canvasGroup = transform.GetComponent<CanvasGroup>();
		}

		void Start()
		{
			if (versionNumber != null)
				versionNumber.text = GM.VersionNumber;

            var date = "";
            if (String.IsNullOrEmpty(date))
            {
                // The "[published]" placeholder is removed from the credits text when the date
                // string is empty.
                credits.text = credits.text.Replace("[published]", "");
            }
            else
            {
                credits.text = credits.text.Replace("[published]", I18nExtension.i18n("common.about.published", date));
            }
            credits.Key = "";
            credits.UpdateText();
		}

        void  OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			// This increment is balanced by the decrement in OnDisable; skipping either would
			// leave the menu count wrong.
			GM.Instance.MenuRefCount++;

			FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
			FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.About, new Hint[] {
				new Hint ("common.hint.legal", "UISubmitSecondary"),
				new Hint ("common.hint.scroll", "Scroll"),
				new Hint ("common.hint.close", "UICancel")});
			FocusManager.Instance.FindFocus (null);
		}

		void  OnDisable()
		{
			GM.OnUIEvent  -=  ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
			GM.Instance.MenuRefCount--;
		}

		public void ProcessUIEvent (string eventName, string data)
		{
			switch (eventName)
			{
				case "about_legal":
					// Legal first closes this screen the same way as the cancel path, then asks
					// for the Legal screen to be shown.
					OnMenuButtonDown ();
					GM.Instance.Event(GameEventType.UI, "Show", "Legal");
					break;

				case "about_close":
					OnMenuButtonDown();
					break;
			}
		}

		private void OnMenuButtonDown()
		{
			FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
			FocusManager.Instance.RemoveHints();
			GM.Instance.Event(GameEventType.UI, "Hide", "About");
		}

		public FindFocusResult FindFocus (bool force)
		{
			// Focus goes to the first Scrollbar under this object; with none, FAIL is reported.
			var scrollbar = GetComponentInChildren<Scrollbar>();
			if (scrollbar != null)
			{
				FocusManager.Instance.SetFocus (scrollbar.gameObject);
				return FindFocusResult.SUCCESS;
			}

			return FindFocusResult.FAIL;
		}

		public void EnableInteraction ()
		{
			canvasGroup.interactable = true;
		}

		public void DisableInteraction ()
		{
			canvasGroup.interactable = false;
		}
	
		public bool HasButton (Button button)
		{
			// True only when the nearest CanvasGroup above the button is this screen's own group,
			// so a button inside a nested CanvasGroup counts as foreign.
			CanvasGroup parent = button.gameObject.GetComponentInParent <CanvasGroup> ();
			return (parent != null ? HasCanvasGroup (parent) : false);
		}

		public bool HasObject (GameObject obj)
		{
			CanvasGroup parent = obj.GetComponentInParent <CanvasGroup> ();
			return (parent != null ? HasCanvasGroup (parent) : false);
		}

		public bool HasCanvasGroup (CanvasGroup cg)
		{
			return (canvasGroup == cg);
		}

		public Transform GetTransform ()
		{
			return transform;
		}
	}
}
