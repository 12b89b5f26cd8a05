/*
 * Shows one line of dialog in a bubble that fades in, steps through its message in parts, fades
 * out and hides itself. Set fills the speaker and text, looks up the text, follow-up event,
 * follow-up dialog and delay through I18n keys built from the dialog's typeKey and id, and
 * restarts the timeline. SplitMessage cuts the text into parts that fit the message box, each with
 * a cumulative end time. Update walks those times each frame, OnClick reschedules them to skip
 * ahead, and Hide raises the follow-ups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace JALVIVIK.DirtyRace {
    public class SpeechBubble : MonoBehaviour {
        /// <summary>
        /// Base seconds a part stays up in quick mode (Min) or normal mode (Max), before the length
        /// bonus from CalcMessageTime.
        /// </summary>
        public float timeInSecMin = 2.5f;

        public float timeInSecMax = 4.5f;

        public float fadeTime = 0.3f;

        public Text speakerText;

        public Text messageText;

        private Image background;

        /// <summary>
        /// Time.time of the last Set; every time in splits and timeInSec is measured from here.
        /// </summary>
        private float lastChange;

        /// <summary>
        /// Total bubble lifetime after lastChange, fades included; Update hides the bubble once it
        /// has passed.
        /// </summary>
        private float timeInSec;

        private Color bgColor;

        private Color speakerColor;

        private Color messageColor;

        private Color clearColor;

        private string eventId;

        private string dialogId;

        private float delay;

        private string speaker;

        private bool inited;

        /// <summary>
        /// Index of the part on screen; it equals splits.Count once every part has been passed.
        /// </summary>
        private int activeSplit;

        private List<Message> splits = new List<Message>();

        /// <summary>
        /// Shows the translated driver name from "drivers.&lt;name&gt;.name" when that key exists,
        /// else the raw speaker string; lowercasing uses the invariant culture, so the key does not
        /// depend on the device locale.
        /// </summary>
        public string Speaker {
            get {
                return speaker;
            }
            set {
                speaker = value;
                var speakerKey = string.Format("drivers.{0}.name", speaker.ToLower(CultureInfo.InvariantCulture));
                if (I18n.Instance.ContainsKey(speakerKey)) {
                    speakerText.text = I18nExtension.i18n(speakerKey);
                } else {
                    speakerText.text = speaker;
                }
            }
        }

        /// <summary>
        /// Runs once, lazily from the first Set. It keeps the editor colours as fade targets and
        /// makes the background and both texts fully transparent, so the fade-in after Set starts
        /// from clear.
        /// </summary>
        private void Init() {
            background = GetComponent<Image>();
            // Clicks on nearly transparent pixels of the background do not hit the bubble.
            background.alphaHitTestMinimumThreshold = 0.05f;
            inited = true;
            gameObject.SetActive(false);
            dialogId = "";
            eventId = "";
            delay = 0f;
            activeSplit = 0;
            bgColor = background.color;
            speakerColor = speakerText.color;
            messageColor = messageText.color;
            clearColor = new Color(1f, 1f, 1f, 0f);
            background.color = clearColor;
            speakerText.color = clearColor;
            messageText.color = clearColor;
        }

        /// <summary>
        /// Three phases by time since lastChange. Example with fadeTime 0.3 and timeInSec 5.3: from
        /// 0 to 0.3 the colours rise from clear, from 5.0 to 5.3 they fall back, and after 5.3 Hide
        /// runs. Color.Lerp clamps its factor, so a negative t2 gives clear.
        /// </summary>
        private void Update() {
            if (!inited) {
                return;
            }
            float elapsed = Time.time - lastChange;
            if (elapsed < fadeTime) {
                float t = elapsed / fadeTime;
                background.color = Color.Lerp(clearColor, bgColor, t);
                speakerText.color = Color.Lerp(clearColor, speakerColor, t);
                messageText.color = Color.Lerp(clearColor, messageColor, t);
            } else if (elapsed > timeInSec - fadeTime || activeSplit >= splits.Count) {
                float t2 = (timeInSec - elapsed) / fadeTime;
                background.color = Color.Lerp(clearColor, bgColor, t2);
                speakerText.color = Color.Lerp(clearColor, speakerColor, t2);
                messageText.color = Color.Lerp(clearColor, messageColor, t2);
            } else {
                background.color = bgColor;
                speakerText.color = speakerColor;
                messageText.color = messageColor;
                // A part is replaced only after its cumulative end time, and at most one part
                // advances per frame.
                if (activeSplit < splits.Count && elapsed > splits[activeSplit].timeInSec) {
                    activeSplit++;
                    if (activeSplit < splits.Count) {
                        messageText.text = splits[activeSplit].text;
                    }
                }
            }
            if (lastChange + timeInSec < Time.time) {
                Hide();
            }
        }

        /// <summary>
        /// Needs at least two data entries: the speaker, then either the literal text
        /// (DialogNoTranslate and Mission) or an id for the key "&lt;typeKey&gt;.&lt;id&gt;.text",
        /// with a third entry passed to that lookup. With fewer entries the previous text and
        /// follow-ups are kept and only the timeline restarts.
        /// </summary>
        public void Set(Dialog dialog, bool quickMode) {
            if (!inited) {
                Init();
            }
            if (dialog.data.Length >= 2) {
                Speaker = dialog.data[0];
                if (dialog.type == Dialog.DialogType.DialogNoTranslate) {
                    SplitMessage(dialog.data[1], quickMode);
                } else if (dialog.type == Dialog.DialogType.Mission) {
                    SplitMessage(dialog.data[1], quickMode);
                } else {
                    var textKey = string.Format("{0}.{1}.text", dialog.typeKey, dialog.data[1]);
                    if (dialog.data.Length == 2) {
                        if (!string.IsNullOrEmpty(textKey)) {
                            SplitMessage(I18nExtension.i18n(textKey), quickMode);
                        }
                    } else {
                        SplitMessage(I18nExtension.i18n(textKey, dialog.data[2]), quickMode);
                    }
                }
                var actionEventIdKey = string.Format("{0}.{1}.action_event1", dialog.typeKey, dialog.data[1]);
                if (I18n.Instance.ContainsKey(actionEventIdKey)) {
                    eventId = I18nExtension.i18n(actionEventIdKey);
                } else {
                    eventId = "";
                }
                var actionDialogIdKey = string.Format("{0}.{1}.action_dialog1", dialog.typeKey, dialog.data[1]);
                if (I18n.Instance.ContainsKey(actionDialogIdKey)) {
                    dialogId = I18nExtension.i18n(actionDialogIdKey);
                }
                else {
                    dialogId = "";
                }
                delay = 0f;
                // A missing key or unparsable value leaves the delay at 0; the invariant culture
                // makes a dot the decimal separator.
                var actionDelayKey = string.Format("{0}.{1}.delay", dialog.typeKey, dialog.data[1]);
                if (I18n.Instance.ContainsKey(actionDelayKey)) {
                    try {
                        delay = float.Parse(I18nExtension.i18n(actionDelayKey), CultureInfo.InvariantCulture);
                    } catch {
                    }
                }
            }
            lastChange = Time.time;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Raises the follow-up UI event with the speaker as data and, separately, a "Dialog" event
        /// with "speaker,dialogId", both after delay; an empty id raises nothing.
        /// </summary>
        public void Hide() {
            gameObject.SetActive(false);
            if (eventId.Length > 0) {
                GM.Instance.Event(GameEventType.UI, eventId, Speaker, delay);
            }
            if (dialogId.Length > 0) {
                GM.Instance.Event(GameEventType.UI, "Dialog", Speaker + "," + dialogId, delay);
            }
        }

        /// <summary>
        /// Tries one part, then two, three and so on, with a maximum length of text.Length /
        /// partCount + 5, until every part's preferred height fits the message box. Parts are
        /// measured by assigning them to messageText, so the first part is written back at the end.
        /// Example: a 100-character text too tall as one part is retried with parts of at most 55
        /// characters.
        /// </summary>
        private void SplitMessage(string text, bool quickMode) {
            splits.Clear();
            activeSplit = 0;
            bool allPartsFit = false;
            int partCount = 1;
            while (!allPartsFit) {
                splits.Clear();
                string[] parts = Split(text, text.Length / partCount + 5);
                allPartsFit = true;
                string[] partsToCheck = parts;
                foreach (string part in partsToCheck) {
                    messageText.text = part;
                    if (messageText.preferredHeight > messageText.rectTransform.rect.size.y) {
                        allPartsFit = false;
                        break;
                    }
                }
                if (allPartsFit) {
                    // End times accumulate: in normal mode two parts of 50 characters each last
                    // 4.5 + 1 = 5.5 seconds, giving end times 5.5 and 11.0.
                    float endTime = 0f;
                    string[] partsToAdd = parts;
                    foreach (string partText in partsToAdd) {
                        Message message = default(Message);
                        message.quickMode = quickMode;
                        message.text = partText;
                        message.timeInSec = endTime + CalcMessageTime(message.text, message.quickMode);
                        endTime = message.timeInSec;
                        splits.Add(message);
                    }
                }
                partCount++;
            }
            if (splits.Count > 0) {
                messageText.text = splits[0].text;
                // Adds room for the fade in and fade out: 11.0 + 2 × 0.3 = 11.6 in the example
                // above.
                timeInSec = splits[splits.Count - 1].timeInSec + fadeTime * 2f;
            }
        }

        /// <summary>
        /// Adds one second per whole 30 characters, only for texts longer than 30: 75 characters in
        /// quick mode give 2.5 + 2 = 4.5 seconds, while 30 characters give just the base time.
        /// </summary>
        private float CalcMessageTime(string text, bool quickMode) {
            float messageTime = quickMode ? timeInSecMin : timeInSecMax;
            int charsPerExtraSecond = 30;
            if (text.Length > charsPerExtraSecond) {
                messageTime += (float)(text.Length / charsPerExtraSecond);
            }
            return messageTime;
        }

        /// <summary>
        /// While more than maxLength characters remain, a part ends at the last space or tab inside
        /// that window; with none, or one at the first character, the text is cut at maxLength. The
        /// remainder is taken whole, and the separator that starts the next part is removed by
        /// Trim.
        /// </summary>
        private string[] Split(string text, int maxLength) {
            List<string> parts = new List<string>();
            int startIndex = 0;
            while (text.Length > startIndex) {
                int breakIndex = ((startIndex + maxLength < text.Length) ? text.Substring(startIndex, maxLength).LastIndexOfAny(" \t".ToCharArray()) : (text.Length - startIndex));
                int partLength = ((breakIndex <= 0) ? maxLength : breakIndex);
                parts.Add(text.Substring(startIndex, partLength).Trim());
                startIndex += partLength;
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Skips ahead unless every part has passed or the fade-out has begun. The current part's
        /// end moves to now, so Update advances next frame; for the last part it moves fadeTime
        /// ahead, so the fade-out starts at once. Later parts are rescheduled from there, and the
        /// lifetime ends with the last one, without the fade margin. Example: a single part clicked
        /// at 1.2 s with fadeTime 0.3 fades from 1.2 and hides after 1.5.
        /// </summary>
        public void OnClick() {
            float elapsed = Time.time - lastChange;
            if (activeSplit < splits.Count && elapsed + fadeTime < timeInSec) {
                Message value = splits[activeSplit];
                value.timeInSec = elapsed;
                if (activeSplit == splits.Count - 1) {
                    value.timeInSec += fadeTime;
                }
                splits[activeSplit] = value;
                float endTime = value.timeInSec;
                timeInSec = timeInSecMin;
                for (int i = activeSplit + 1; i < splits.Count; i++) {
                    value = splits[i];
                    value.timeInSec = endTime + CalcMessageTime(value.text, value.quickMode);
                    endTime = value.timeInSec;
                    splits[i] = value;
                }
                timeInSec = endTime;
            }
        }
        /// <summary>
        /// One part of the message; timeInSec is its cumulative end time after lastChange, and
        /// quickMode is kept so OnClick can recompute durations.
        /// </summary>
        private struct Message {
            public string text;

            public float timeInSec;

            public bool quickMode;
        }
    }
}
