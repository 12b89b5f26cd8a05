/*
 * A subclass of EventTrigger that overrides every event handler with an empty body. The base
 * handlers run the matching entries in the triggers list. Because none of these overrides call
 * base, triggers set up in the Inspector never fire for these events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TestMousePointerEvent : EventTrigger
{
	/// <summary>
	/// Public methods with no parameters can be picked as UnityEvent targets in the Inspector.
	/// </summary>
	public void OnEnter() {
		
	}

	public void OnExit() {
		
	}

    /// <summary>
    /// Empty and without a base call, so BeginDrag entries in triggers are skipped.
    /// </summary>
    public override void OnBeginDrag(PointerEventData data) {
    }

    public override void OnCancel(BaseEventData data) {
    }

    public override void OnDeselect(BaseEventData data) {
    }

    public override void OnDrag(PointerEventData data) {
    }

    public override void OnDrop(PointerEventData data) {
    }

    public override void OnEndDrag(PointerEventData data) {
    }

    /// <summary>
    /// Runs when a drag may start, before OnBeginDrag.
    /// </summary>
    public override void OnInitializePotentialDrag(PointerEventData data) {
    }

    public override void OnMove(AxisEventData data) {
    }

    public override void OnPointerClick(PointerEventData data) {
    }

    public override void OnPointerDown(PointerEventData data) {
    }

    public override void OnPointerEnter(PointerEventData data) {
    }

    public override void OnPointerExit(PointerEventData data) {
    }

    public override void OnPointerUp(PointerEventData data) {
    }

    public override void OnScroll(PointerEventData data) {
    }

    public override void OnSelect(BaseEventData data) {
    }

    public override void OnSubmit(BaseEventData data) {
    }

    /// <summary>
    /// The EventSystem calls this while the object is selected.
    /// </summary>
    public override void OnUpdateSelected(BaseEventData data) {
    }
}
