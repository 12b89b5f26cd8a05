/*
 * Parses dialog requests and shows them in a box with answer buttons. Dialog splits a
 * comma-separated payload into unescaped fields, usually the speaker and then a text or id. It
 * also checks I18n keys to tell whether the dialog needs answers. DialogBox.Set picks a filler by
 * type: plain text, a translated job text, a mission with inline action pairs, or a translated
 * dialog whose buttons, events, chained dialogs, delay and menu action come from I18n keys. A
 * button press reaches OnAction with a 1-based id, and the menu button reaches OnMenuButtonDown.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
    public class Dialog
    {
        public enum DialogType
        {
            Dialog,
            DialogNoTranslate,
            Job,
            Mission,
        }

        public DialogType type;
        public string[] data;

        /// <summary>
        /// Lower-cased type name used as a key prefix; for example Mission gives "mission".
        /// </summary>
        public string typeKey { get { return type.ToString().ToLower(CultureInfo.InvariantCulture); } }
        /// <summary>
        /// Missions need fields beyond speaker and text; other translated types need a key such as
        /// "dialog.intro.action_text1" when data[1] is "intro".
        /// </summary>
        public bool hasAnswer
        {
            get
            {
                if (type == DialogType.DialogNoTranslate || data.Length < 2)
                    return false;

                if (type == DialogType.Mission)
                    return data.Length > 2;

                return I18n.Instance.ContainsKey(string.Format("{0}.{1}.action_text1", typeKey, data[1]));
            }
        }

        public bool hasDialog
        {
            get
            {
                if (type == DialogType.DialogNoTranslate || data.Length < 2)
                    return false;

                return I18n.Instance.ContainsKey(string.Format("{0}.{1}.action_dialog1", typeKey, data[1]));
            }
        }

        public bool hasMenuAction
        {
            get
            {
                if (type == DialogType.DialogNoTranslate || data.Length < 2)
                    return false;

                return I18n.Instance.ContainsKey(string.Format("{0}.{1}.action_menu", typeKey, data[1]));
            }
        }

        /// <summary>
        /// Equal when the type matches and both field arrays hold the same strings in the same
        /// order.
        /// </summary>
        public bool IsEqual(Dialog otherDialog)
        {
            if (type != otherDialog.type)
                return false;

            return data.SequenceEqual(otherDialog.data);
        }

        public Dialog(string t, string d)
        {
            // A type name that cannot be parsed leaves type at its default, Dialog, because the
            // exception is swallowed.
            try
            {
                type = t.ToEnum<DialogType>();
            }
            catch
            { }

            // A null payload gives an empty array, so the has... properties see fewer than two
            // fields and return false.
            if (d != null)
            {
                data = d.Split(',');
            }
            else
            {
                data = new string[0];
            }

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = data[i].unescape();
            }
        }
    }

    public class DialogBox : MonoBehaviour,
        IFocusHandler
    {
        public Text msgText;
        public Text speakerText;
        public Button[] actions;

        string actionMenu;

        string speaker;
        public string Speaker
        {
            get { return speaker; }
            // Shows the translation of "drivers.<lower-cased name>.name" when that key exists,
            // otherwise the raw name; the raw value is what chained dialog events send.
            set
            {
                speaker = value;
                string id = string.Format("drivers.{0}.name", speaker.ToLower(CultureInfo.InvariantCulture));
                if (I18n.Instance.ContainsKey(id))
                    speakerText.text = id.i18n();
                else
                    speakerText.text = speaker;
            }
        }

        string msgId;
        public string MessageId
        {
            get { return msgId; }
            set
            {
                msgId = value;
                msgText.text = msgId;
            }
        }

        string Message
        {
            get { return msgText.text; }
            // Setting already-built text clears msgId, so MessageId no longer names what is shown.
            set
            {
                msgText.text = value;
                msgId = "";
            }
        }

        /// <summary>
        /// Both arrays are indexed by 1-based button id, hence one slot more than there are
        /// buttons; OnAction never reads slot 0.
        /// </summary>
        string[] actionEvents;
        string[] actionDialogs;

        /// <summary>
        /// Delay passed with every event this box fires; SetDialog loads it from a ".delay" key.
        /// </summary>
        float delay = 0f;
        CanvasGroup canvasGroup;

        private bool inited = false;
        /// <summary>
        /// Saved on enable and restored on disable, because the box switches the player to UI mode
        /// while shown.
        /// </summary>
        private ControllerMode controllerMode;

        private void Awake()
        {
            // Set can fill the box before it has ever been active, and so before Awake has run.
            // That is why the fillers call Init too. This flag stops a second Init from wiping
            // stored events.
            if (!inited)
            {
                Init();
            }

            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        private void OnEnable()
        {
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Submit);

            controllerMode = GM.Instance.gameController.player.GetControllerMode();
            GM.Instance.gameController.player.SetControllerMode(ControllerMode.UI);
        }

        private void OnDisable()
        {
            // Pairs with the registration made by SetDialog or SetMission.
            if (actionMenu != null)
                GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

            GM.Instance.gameController.player.SetControllerMode(controllerMode);
        }

        private void Init()
        {
            actionEvents = new string[actions.Length + 1];
            actionDialogs = new string[actions.Length + 1];
            delay = 0;

            inited = true;
        }

        /// <summary>
        /// Ids outside 1..actions.Length are ignored; id 1 labels actions[0] and stores its event
        /// in slot 1.
        /// </summary>
        public void SetAction(int id, string textId, string eventName)
        {
            if (id > 0 && id <= actions.Length)
            {
                actions[id - 1].GetComponentInChildren<Text>().text = textId.i18n();
                actionEvents[id] = eventName;
            }
        }

        public void OnAction(int id)
        {
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);

            // Hints and the focus layer are removed even for an out-of-range id, and the box
            // closes either way.
            if (id > 0 && id <= actions.Length)
            {
                if (actionEvents[id] != null && actionEvents[id].Length > 0)
                    GM.Instance.Event(GameEventType.UI, actionEvents[id], id.ToString(), delay);

                // The payload "<speaker>,<dialog id>" is what DialogManager turns into a new
                // Dialog with the same speaker.
                if (actionDialogs[id] != null && actionDialogs[id].Length > 0)
                    GM.Instance.Event(GameEventType.UI, "Dialog", Speaker + "," + actionDialogs[id], delay);
            }

            gameObject.SetActive(false);
        }

        public void Set(Dialog dialog)
        {
            // Cleared first; SetText and SetJob leave it null, so no menu handler is registered or
            // removed for them.
            actionMenu = null;
            switch (dialog.type)
            {
                case Dialog.DialogType.Dialog:
                    SetDialog(dialog.data);
                    break;
                case Dialog.DialogType.Job:
                    SetJob(dialog.data);
                    break;
                case Dialog.DialogType.DialogNoTranslate:
                    SetText(dialog.data);
                    break;
                case Dialog.DialogType.Mission:
                    SetMission(dialog.data);
                    break;
                default:
                    break;
            }

            // The fillers run before activation, so focus is searched among buttons that are
            // already set.
            gameObject.SetActive(true);
            FocusManager.Instance.FindFocus(this);
        }

        /// <summary>
        /// Both fields are shown as given, and only when there are exactly two; every answer button
        /// is hidden.
        /// </summary>
        private void SetText(string[] data)
        {
            if (data.Length == 2)
            {
                Speaker = data[0];
                Message = data[1];
            }

            for (int i = 0; i < actions.Length; ++i)
            {
                actions[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Like SetText, but the message is the translation of "&lt;data[1]&gt;.text".
        /// </summary>
        private void SetJob(string[] data)
        {
            if (data.Length == 2)
            {
                Speaker = data[0];
                Message = (data[1] + ".text").i18n();
            }

            for (int i = 0; i < actions.Length; ++i)
            {
                actions[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fields are speaker, raw message, then pairs of button text key and event name; only
        /// button labels are translated.
        /// </summary>
        private void SetMission(string[] data)
        {
            if (!inited)
            {
                Init();
            }

            if (data.Length >= 2)
            {
                Speaker = data[0];
                Message = data[1];
            }

            for (int i = 0; i < actions.Length; ++i)
            {
                actions[i].gameObject.SetActive(false);
            }

            // Clears chained dialogs left from an earlier box, so a mission button cannot open
            // one.
            Array.Clear(actionDialogs, 0, actionDialogs.Length);

            // Integer division drops a trailing unpaired field: 7 fields give 2 actions, and fewer
            // than 4 fields give none.
            int actionCount = (data.Length - 2) / 2;
            // Buttons fill from the highest used index down: with 6 fields, the pair at 2-3 goes
            // to actions[1] (slot 2) and the pair at 4-5 to actions[0] (slot 1).
            int c = actionCount - 1;
            for (int i = 0; i < actionCount; ++i)
            {
                int pos = 2 + i * 2;
                if (data.Length > pos)
                {
                    actions[c].GetComponentInChildren<Text>().text = data[pos].i18n();
                    actionEvents[(c + 1)] = data[pos + 1];
                    actions[c].gameObject.SetActive(true);
                    c--;
                }
            }

            // The menu button fires the event of the last pair (field 5 with 6 fields), or closes
            // the dialog when there are no pairs.
            if (actionCount > 0)
                actionMenu = data[2 + ((actionCount - 1) * 2) + 1];
            else
                actionMenu = "close_dialog";

            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        }

        /// <summary>
        /// data[1] is the id under "dialog.", and an optional data[2] is passed to the text's
        /// translation. With fewer than two fields nothing is changed.
        /// </summary>
        private void SetDialog(string[] data)
        {
            if (data.Length > 1)
            {
                if (!inited)
                {
                    Init();
                }

                string baseId = "dialog." + data[1];

                Speaker = data[0];

                if (data.Length > 2)
                {
                    Message = (baseId + ".text").i18n(data[2]);
                }
                else
                {
                    Message = (baseId + ".text").i18n();
                }

                delay = 0;
                string id = baseId + ".delay";
                if (I18n.Instance.ContainsKey(id))
                {
                    // A missing or unparsable delay leaves 0.
                    try { delay = float.Parse(id.i18n(), CultureInfo.InvariantCulture); }
                    catch { }
                }

                for (int i = 0; i < actions.Length; ++i)
                {
                    actions[i].gameObject.SetActive(false);
                }

                // Keys are scanned from the highest number down, and each present action_text
                // takes the next button. With three buttons, action_text2 goes to actions[0] and
                // action_text1 to actions[1].
                int c = 0;
                for (int i = actions.Length - 1; i >= 0; --i)
                {
                    id = baseId + ".action_text" + (i + 1);
                    if (I18n.Instance.ContainsKey(id))
                    {
                        actions[c].GetComponentInChildren<Text>().text = id.i18n();
                        actions[c].gameObject.SetActive(true);
                        c++;
                    }

                    // c has already moved past the button just labelled, so its event and chained
                    // dialog are written to that button's 1-based slot.
                    id = baseId + ".action_event" + (i + 1);
                    if (I18n.Instance.ContainsKey(id))
                    {
                        actionEvents[c] = id.i18n();
                    }
                    else
                        actionEvents[c] = "";

                    id = baseId + ".action_dialog" + (i + 1);
                    if (I18n.Instance.ContainsKey(id))
                    {
                        actionDialogs[c] = id.i18n();
                    }
                    else
                        actionDialogs[c] = "";
                }

                var menuId = baseId + ".action_menu";
                if (I18n.Instance.ContainsKey(menuId))
                {
                    actionMenu = menuId.i18n();
                    GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
                }
            }
        }

        /// <summary>
        /// "close_dialog" closes with no delay and an empty payload. Any other menu action hides
        /// the box, then fires that event with "menuButton" as data and the dialog's delay.
        /// </summary>
        private void OnMenuButtonDown()
        {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.RemoveHints();
            if (actionMenu == "close_dialog")
            {
                GM.Instance.Event(GameEventType.UI, "close_dialog", "", 0f);
                gameObject.SetActive(false);
            }
            else if (actions != null)
            {
                gameObject.SetActive(false);
                GM.Instance.Event(GameEventType.UI, actionMenu, "menuButton", delay);
            }
        }

        /// <summary>
        /// Picks the active button with the highest index, which is the one that holds action_text1
        /// or the first mission pair.
        /// </summary>
        public FindFocusResult FindFocus(bool force)
        {
            int actionToSet = -1;
            for (int i = 0; i < actions.Length; i++)
            {
                if (actions[i].gameObject.activeSelf)
                    actionToSet = i;
            }

            if (actionToSet > -1)
            {
                FocusManager.Instance.SetFocus(actions[actionToSet].gameObject);
                return FindFocusResult.SUCCESS;
            }

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            CanvasGroup group = button.gameObject.GetComponentInParent<CanvasGroup>();
            return group != null && HasCanvasGroup(group);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup group = obj.GetComponentInParent<CanvasGroup>();
            return group != null && HasCanvasGroup(group);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
