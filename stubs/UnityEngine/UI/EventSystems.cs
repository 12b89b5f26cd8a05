// Stand-in for UnityEngine.EventSystems: the current selection, the event data the UI hands on, and
// ExecuteEvents calling the handler interfaces of a target's components. There is no pointer here.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; } = MoveDirection.None;
    }

    public interface IEventSystemHandler { }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

        /// <summary>Calls the function on each active and enabled component of the target that implements T.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            bool handled = false;
            foreach (var handler in target.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled) continue;
                functor(handler, eventData);
                handled = true;
            }
            return handled;
        }
    }

    /// <summary>The first event system enabled (and still enabled) is current, as in Unity.</summary>
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;
        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable() => enabledSystems.Add(this);
        void OnDisable() => enabledSystems.Remove(this);

        /// <summary>Deselects the old object and selects the new one through their handlers.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var data = new BaseEventData(this);
            var previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            ExecuteEvents.Execute<IDeselectHandler>(previous, data, (h, d) => h.OnDeselect(d));
            ExecuteEvents.Execute<ISelectHandler>(selected, data, (h, d) => h.OnSelect(d));
        }

        /// <summary>No pointer device: the pointer is never over the UI.</summary>
        public bool IsPointerOverGameObject() => false;
    }

    public enum EventTriggerType { PointerDown }

    /// <summary>Hands the events it receives to its entries registered for their type.</summary>
    public class EventTrigger : MonoBehaviour, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        public class Entry
        {
            public EventTriggerType eventID;
            public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        void Raise(EventTriggerType id, BaseEventData data)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == id) entry.callback.Invoke(data);
        }

        // Only PointerDown entries can be made (the one type src names); the other events have none to call.
        public virtual void OnPointerDown(PointerEventData data) => Raise(EventTriggerType.PointerDown, data);
        public virtual void OnPointerEnter(PointerEventData data) { }
        public virtual void OnPointerExit(PointerEventData data) { }
        public virtual void OnPointerUp(PointerEventData data) { }
        public virtual void OnPointerClick(PointerEventData data) { }
        public virtual void OnDrag(PointerEventData data) { }
        public virtual void OnDrop(PointerEventData data) { }
        public virtual void OnScroll(PointerEventData data) { }
        public virtual void OnUpdateSelected(BaseEventData data) { }
        public virtual void OnSelect(BaseEventData data) { }
        public virtual void OnDeselect(BaseEventData data) { }
        public virtual void OnMove(AxisEventData data) { }
        public virtual void OnInitializePotentialDrag(PointerEventData data) { }
        public virtual void OnBeginDrag(PointerEventData data) { }
        public virtual void OnEndDrag(PointerEventData data) { }
        public virtual void OnSubmit(BaseEventData data) { }
        public virtual void OnCancel(BaseEventData data) { }
    }
}
