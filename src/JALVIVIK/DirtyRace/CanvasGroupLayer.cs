/*
 * Keeps one layer's focus handlers in a list, plus the object that last held focus. Callers add or
 * remove a handler through the two methods.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	public class CanvasGroupLayer {
		public List<IFocusHandler> focusHandlers = new List<IFocusHandler>();

		public GameObject lastFocus;

		public void AppendGroupWithFocusHandler(IFocusHandler focusHandler) {
			focusHandlers.Add(focusHandler);
		}

		public void SubtractGroupWithFocusHandler(IFocusHandler focusHandler) {
			focusHandlers.Remove(focusHandler);
		}
	};
}
