/*
 * When the mouse is pressed on this object's collider, sends the configured event type, name and
 * data, then plays the UI click sound.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ClickEvent : MonoBehaviour
    {
        public GameEventType eventType = GameEventType.UI;
        public string eventName = "";
        public string data = "";

        void OnMouseDown()
        {
            GM.Instance.Event(eventType, eventName, data, 0);
            AudioManager.Instance.PlaySound("sfx.ui.onClick", 0f);
        }
    }
}
