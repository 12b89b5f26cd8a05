/*
 * Adds, at Start, a PointerDown entry to an EventTrigger on this GameObject, and that entry
 * forwards to OnPointerDownDelegate, which is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TestMouseDelegate : EventTrigger
{
    // Start is called before the first frame update
    void Start()
    {
        EventTrigger eventTrigger = GetComponent<EventTrigger>();
        Entry entry = new Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((data) =>
        {
            // The cast holds because pointer-down events carry PointerEventData.
            OnPointerDownDelegate((PointerEventData)data);
        });
        eventTrigger.triggers.Add(entry);
    }

    public void OnPointerDownDelegate(PointerEventData data)
    {
        
    }
}
