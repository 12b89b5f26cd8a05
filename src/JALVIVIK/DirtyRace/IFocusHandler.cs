using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
	// A screen whose canvas groups take part in FocusManager's layers.
	public interface IFocusHandler {
		/// <summary>
		/// GarageMechanicButtons ignores force and fails only when inactive or when it has no
		/// button.
		/// </summary>
		FindFocusResult FindFocus(bool force);
		void EnableInteraction();
		void DisableInteraction();
		bool HasButton(Button button);
		bool HasObject(GameObject obj);
		bool HasCanvasGroup(CanvasGroup cg);
		Transform GetTransform();
	}
}
