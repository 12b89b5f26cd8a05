/*
 * Shows queued text messages one at a time, each for a bounded time. AddMessage, also reached
 * through "Message" UI events, queues the text with the current minTime and maxTime converted to
 * milliseconds. Update shows the next message when none is active. A message that has a successor
 * waiting stays at least its minimum time, and the last message stays up to its maximum time
 * before the box hides. Times are measured with Environment.TickCount against lastChange.
 */
using System;
using System.Collections.Generic;
using Rewired;
using JALVIVIK.Vehicle;
using UnityEngine.UI;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    class Message
    {
        public string text;
        /// <summary>
        /// Both values are in milliseconds.
        /// </summary>
        public int minTime, maxTime;

        public Message(string text, float minTime, float maxTime)
        {
            this.text = text;
            // Example: 3 seconds becomes 3000.
            this.minTime = (int)(minTime * 1000);
            this.maxTime = (int)(maxTime * 1000);
        }
    }

    public class MessageBox: MonoBehaviour
    {
        private Image background;
        private Text message;
        private Queue<Message> messages = new Queue<Message>();
        private Message activeMessage = null;
        /// <summary>
        /// Holds the TickCount at the moment the current message was shown.
        /// </summary>
        private int lastChange;

        /// <summary>
        /// Both are in seconds and are copied into each message when it is queued, so changing them
        /// affects only later messages.
        /// </summary>
        public float minTime = 3;
        public float maxTime = 6;

        void Awake()
        {
            message = GetComponentInChildren<Text>();
            message.text = "";
            background = GetComponentInChildren<Image>();
            // The box stays hidden until the first message arrives.
            Hide();
        }

        
        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }
        
        void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "Message")
            {
                AddMessage(data);
            }
        }

        
        void Update()
        {
            if (activeMessage == null && messages.Count > 0)
            {
                ShowNextMessage();
                return;
            } else if (activeMessage != null && messages.Count > 0)
            {

                // Example: a message shown at tick 10000 with minTime 3000 is replaced by the
                // waiting one once the tick count passes 13000.
                if ((lastChange + activeMessage.minTime) < Environment.TickCount)
                {
                    ShowNextMessage();
                    return;
                }

            } else if (activeMessage != null && messages.Count == 0)
            {

                
                // With nothing waiting, the message stays until maxTime has passed (6000 ms by
                // default), then the box hides.
                if ((lastChange + activeMessage.maxTime) < Environment.TickCount)
                {
                    activeMessage = null;
                    Hide();
                }
            }
        }

        public void AddMessage(string text)
        {
            messages.Enqueue(new Message(text, minTime, maxTime));
        }

        private void ShowNextMessage()
        {
            lastChange = Environment.TickCount;
            activeMessage = messages.Dequeue();
            message.text = activeMessage.text;
            background.gameObject.SetActive(true);
            message.gameObject.SetActive(true);
        }

        private void Hide()
        {
            background.gameObject.SetActive(false);
            message.gameObject.SetActive(false);
        }
    }
}
