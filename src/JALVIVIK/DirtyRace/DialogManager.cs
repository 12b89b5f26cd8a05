/*
 * Queues dialog requests that arrive as UI events and shows them one at a time. ProcessUIEvent
 * turns the four dialog event names into Dialog objects and drops a repeat of the last request. It
 * also handles clearing and subtitles. Once both the box and the bubble are hidden, Update gives
 * the next request to the dialog box when it needs answers and to the speech bubble otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class DialogManager : MonoBehaviour
    {
        public DialogBox dialogBox;
        public SpeechBubble speechBubble;
        public Subtitle subtitle;

        private Queue<Dialog> events;
        Dialog activeDialog;

        private void Awake()
        {
            events = new Queue<Dialog>();
        }

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        // Update is called once per frame
        void Update()
        {
            if (dialogBox != null && dialogBox.gameObject != null && !dialogBox.gameObject.activeSelf &&
                speechBubble != null && speechBubble.gameObject != null && !speechBubble.gameObject.activeSelf)
            {
                // Reset whenever both are hidden, so once a dialog closes an identical request is
                // accepted again.
                activeDialog = null;
                if (events != null && events.Count > 0)
                {
                    activeDialog = events.Dequeue();
                    if (activeDialog.hasAnswer)
                    {
                        dialogBox.Set(activeDialog);
                    }
                    else
                    {
                        // The flag tells the bubble whether more dialogs are waiting.
                        speechBubble.Set(activeDialog, events.Count > 0);
                    }
                }
            }
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            if (events == null)
                return;

            switch (eventName)
            {
                case "Dialog":
                case "DialogNoTranslate":
                case "Job":
                case "Mission":
                    {
                        var d = new Dialog(eventName, data);

                        // With an empty queue the on-screen dialog is compared, otherwise the
                        // newest queued one. For example, a repeated "Dialog" event arriving while
                        // the first is shown leaves only the first.
                        if (
                            (events.Count == 0 && activeDialog != null && d.IsEqual(activeDialog)) ||
                            (events.Count > 0 && d.IsEqual(events.ElementAt(events.Count - 1))))
                            return;

                        events.Enqueue(d);
                        break;
                    }
                case "DialogClear":
                    {
                        // Only the speech bubble is hidden here; an open dialog box stays until it
                        // is answered.
                        if (speechBubble != null && speechBubble.gameObject.activeSelf)
                        {
                            speechBubble.Hide();
                            activeDialog = null;
                        }
                        events.Clear();
                        subtitle.Hide();
                        break;
                    }
                case "Subtitle":
                    {
                        subtitle.Show(data);
                        subtitle.gameObject.SetActive(true);
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
