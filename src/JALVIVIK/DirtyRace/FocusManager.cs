using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
	// Keeps the UI focus: screens register their canvas groups as layers, only the top layer is interactive,
	// and the hints of the open screen are shown through the scene's HintHelper.
	public sealed class FocusManager {
		/// <summary>
		/// One shared instance, built by the static initializer.
		/// </summary>
		private static readonly FocusManager instance = new FocusManager();
		public static FocusManager Instance { get { return instance; } }

		/// <summary>
		/// A stack of layers. The last entry is the active one, and only its handlers stay
		/// interactive.
		/// </summary>
		private List<CanvasGroupLayer> layers = new List<CanvasGroupLayer>();
		private HintID hintID = HintID.None;

		private CanvasGroupLayer ActiveLayer {
			get { return layers.Count > 0 ? layers[layers.Count - 1] : null; }
		}

		/// <summary>
		/// The current top layer keeps its focused object so it can be restored later. Its handlers
		/// are disabled before the new layer goes on top.
		/// </summary>
		public void RegisterCanvasGroupLayer(IFocusHandler focusHandler, GameObject obj) {
			CanvasGroupLayer active = ActiveLayer;
			if (active != null) {
				active.lastFocus = GetFocusedItem();
				foreach (IFocusHandler handler in active.focusHandlers)
					handler.DisableInteraction();
			}
			CanvasGroupLayer layer = new CanvasGroupLayer();
			layer.AppendGroupWithFocusHandler(focusHandler);
			layers.Add(layer);
			focusHandler.EnableInteraction();
		}

		public void UnregisterActiveCanvasGroupLayer(IFocusHandler focusHandler, GameObject obj) {
			// The layer holding the handler is removed even if it is not on top.
			CanvasGroupLayer layer = layers.Find(l => l.focusHandlers.Contains(focusHandler));
			if (layer == null)
				return;
			bool wasActive = layer == ActiveLayer;
			layers.Remove(layer);
			CanvasGroupLayer active = ActiveLayer;
			// Only removing the top layer re-enables the next one. Its remembered focus is
			// restored, or a new focus is searched for when that object is gone or inactive.
			if (wasActive && active != null) {
				foreach (IFocusHandler handler in active.focusHandlers)
					handler.EnableInteraction();
				if (active.lastFocus == null || !SetFocus(active.lastFocus))
					FindFocus();
			}
		}

		public void AppendCanvasGroupToActiveLayer(IFocusHandler focusHandler, GameObject obj) {
			// An empty layer is created when none exists, so the handler always lands on a layer.
			if (ActiveLayer == null)
				layers.Add(new CanvasGroupLayer());
			ActiveLayer.AppendGroupWithFocusHandler(focusHandler);
			focusHandler.EnableInteraction();
		}

		public void SubtractCanvasGroupFromActiveLayer(IFocusHandler focusHandler, GameObject obj = null) {
			if (ActiveLayer != null)
				ActiveLayer.SubtractGroupWithFocusHandler(focusHandler);
		}

		public bool IsIFocusHandlerOnActiveLayer(IFocusHandler focusHandler) {
			return ActiveLayer != null && ActiveLayer.focusHandlers.Contains(focusHandler);
		}

		public bool ButtonIsOnActiveLayer(Button button) {
			return ActiveLayer != null && ActiveLayer.focusHandlers.Exists(h => h.HasButton(button));
		}

		public bool GameObjectIsOnActiveLayer(GameObject obj) {
			return obj != null && ActiveLayer != null && ActiveLayer.focusHandlers.Exists(h => h.HasObject(obj));
		}

		public bool SetFocus(GameObject target) {
			// Fails without changing the selection when the target is null or inactive, or when
			// the scene has no EventSystem.
			if (target == null || !target.activeInHierarchy || EventSystem.current == null)
				return false;
			EventSystem.current.SetSelectedGameObject(target);
			return true;
		}

		// Focuses the active object of that name on the active layer; one on a layer under a window takes the focus when
		// that layer is on top again.
		public bool SetFocus(string name) {
			// Layers are searched from the top down, and the first active match wins. A match on a
			// lower layer only becomes that layer's remembered focus, yet still returns true.
			for (int i = layers.Count - 1; i >= 0; i--) {
				foreach (IFocusHandler handler in layers[i].focusHandlers) {
					foreach (Transform t in handler.GetTransform().GetComponentsInChildren<Transform>()) {
						if (t.name != name || !t.gameObject.activeInHierarchy)
							continue;
						if (layers[i] == ActiveLayer)
							return SetFocus(t.gameObject);
						layers[i].lastFocus = t.gameObject;
						return true;
					}
				}
			}
			return false;
		}

		public GameObject GetFocusedItem() {
			return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		}

		public CanvasGroup FocusedCanvasGroup() {
			GameObject focused = GetFocusedItem();
			return focused != null ? focused.GetComponentInParent<CanvasGroup>() : null;
		}

		public void SetLastFocus(GameObject obj) {
			if (ActiveLayer != null)
				ActiveLayer.lastFocus = obj;
		}

		// Asks the given screen, or each screen of the active layer, to take the focus.
		public FindFocusResult FindFocus(IFocusHandler focusHandler = null, bool force = true) {
			// A copy of the handler list, so handlers that change the layers during FindFocus
			// cannot break the loop.
			List<IFocusHandler> handlers = focusHandler != null ? new List<IFocusHandler> { focusHandler }
				: ActiveLayer != null ? new List<IFocusHandler>(ActiveLayer.focusHandlers) : new List<IFocusHandler>();
			foreach (IFocusHandler handler in handlers) {
				FindFocusResult result = handler.FindFocus(force);
				if (result == FindFocusResult.SUCCESS)
					return FindFocusResult.SUCCESS;
				// a screen that leaves it to the manager: its first interactable button takes the focus
				if (result == FindFocusResult.UNIMPLEMENTED) {
					foreach (Button button in handler.GetTransform().GetComponentsInChildren<Button>())
						if (button.interactable && SetFocus(button.gameObject))
							return FindFocusResult.SUCCESS;
				}
			}
			return FindFocusResult.FAIL;
		}

		public void FindFocusIfNeeded(IFocusHandler focusHandler = null) {
			// Searches only when the current focus is off the active layer. The search passes
			// force false.
			if (!GameObjectIsOnActiveLayer(GetFocusedItem()))
				FindFocus(focusHandler, false);
		}

		// The player moves: a focus that is gone, or a button that can no longer be used, is found anew.
		public void UIMovementDetected() {
			Selectable focused = GetFocusedItem() != null ? GetFocusedItem().GetComponent<Selectable>() : null;
			// A focused control that has become non-interactable is replaced even when it is still
			// on the active layer.
			if (focused != null && !focused.IsInteractable())
				FindFocus(null, false);
			else
				FindFocusIfNeeded();
		}

		public void Cleanup() {
			layers.Clear();
			RemoveHints();
		}

		public HintID GetHintID() {
			return hintID;
		}

		public void ShowHints(Hint.Origin origin, Hint.Orientation orientation, HintID id, params Hint[] newHints) {
			ShowHints(origin, orientation, id, Vector2.zero, newHints);
		}

		// The hints of a screen are drawn once: a screen that asks again with the same id keeps what is shown.
		public void ShowHints(Hint.Origin origin, Hint.Orientation orientation, HintID id, Vector2 offset, params Hint[] newHints) {
			// HintID.None never matches, so hints without an id are always redrawn.
			if (id != HintID.None && id == hintID)
				return;
			RemoveHints();
			hintID = id;
			// Nothing is drawn when the scene has no HintHelper or it lacks a label template.
			HintHelper helper = Object.FindObjectOfType<HintHelper>();
			if (helper == null || helper.labelTemplate == null)
				return;
			helper.root.localPosition = offset;
			foreach (Hint hint in newHints) {
				LocalizedText label = Object.Instantiate(helper.labelTemplate, helper.root);
				label.gameObject.SetActive(true);
				label.Key = hint.title;
				// Each action adds a white keycap under the same root, after its label.
				foreach (string action in hint.actions)
					GetButton(action, Color.white);
			}
		}

		public void RemoveHints() {
			hintID = HintID.None;
			HintHelper helper = Object.FindObjectOfType<HintHelper>();
			if (helper != null && helper.root != null) {
				// Object.Destroy takes effect at the end of the frame, so the children still exist
				// until then.
				foreach (Transform child in helper.root)
					Object.Destroy(child.gameObject);
			}
		}

		// The hints that a screen shows itself, with their titles translated.
		public Hint[] TransferHints(Hint[] newHints) {
			Hint[] result = (Hint[])newHints.Clone();
			for (int i = 0; i < result.Length; i++)
				result[i].title = result[i].title.i18n();
			return result;
		}

		// A keycap showing the key of the action, made from the HintHelper's template.
		public RectTransform GetButton(string action, Color color) {
			HintHelper helper = Object.FindObjectOfType<HintHelper>();
			if (helper == null || helper.keycapTemplate == null)
				return null;
			// The keycap is parented to the hint root, so RemoveHints destroys it along with the
			// labels.
			GameObject keycap = Object.Instantiate(helper.keycapTemplate, helper.root);
			keycap.SetActive(true);
			Text keycapText = keycap.GetComponentInChildren<Text>();
			if (keycapText != null) {
				keycapText.text = action;
				keycapText.color = color;
			}
			return keycap.GetComponent<RectTransform>();
		}
	}
}
