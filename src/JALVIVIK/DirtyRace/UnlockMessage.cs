/*
 * Queues unlock notices from UI events and shows them one at a time in an animated panel.
 * ProcessUIEvent queues the data of unlocked_race events and plays a sound on unlocked_race_sfx.
 * Show dequeues one entry, picks its icon and text, sets an expiry displayTime seconds ahead and
 * raises unlocked_race_sfx itself. Update shows the next entry when the current one expires, or
 * closes the panel. It destroys this object once the queue is empty and the animator is in Closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    public class UnlockMessage : MonoBehaviour
    {
        public Image icon;
        public LocalizedText text;
        public Animator anim;

        public Sprite backyardIcon;
        public Sprite imalonaIcon;
        public Sprite guttaIcon;
        public Sprite yanaginForestIcon;
        public Sprite mountYanaginIcon;
        public Sprite bulletRunIcon;
        public Sprite boodjaLake400Icon;
        public Sprite boodjaLake800Icon;
        public Sprite boodjaLake1600Icon;
        public Sprite doogaMineIcon;
        public Sprite airstripIcon;
        public Sprite skillIcon;

        /// <summary>
        /// Seconds each entry stays up before the next entry replaces it or the panel closes.
        /// </summary>
        public float displayTime = 4.5f;

        private Queue<string> unlocks = new Queue<string>();
        /// <summary>
        /// Expiry time of the entry on show. 0 means nothing has been shown yet, so Update shows
        /// the first queued entry at once.
        /// </summary>
        private float time = 0;

        private void Awake()
        {
        }

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "unlocked_race")
            {
                unlocks.Enqueue(data);
            }
            else if (eventName == "unlocked_race_sfx")
            {
                AudioManager.Instance.PlaySound("sfx.race.unlock", 0);
            }
        }

        void Update()
        {
            if (time == 0)
            {
                if (unlocks.Count > 0)
                    Show();
            }            
            else if (Time.time > time)
            {
                // An entry queued while the previous one is up waits for that entry's expiry.
                if (unlocks.Count > 0)
                    Show();
                else
                    Hide();

                // While the queue stays empty, Hide runs on every later frame. The object is
                // destroyed only once the animator's first layer reports the Closed state.
                if (unlocks.Count == 0)
                {
                    if (anim.GetCurrentAnimatorStateInfo(0).IsName("Closed"))
                        Destroy(gameObject);
                }
            }
        }

        private void Show()
        {
            // Each entry is comma-separated, and its first part is a key that picks the icon. A
            // key matching none of those listed keeps the previous sprite.
            string[] one = unlocks.Dequeue().Split(',');
            if (one[0] == "race.Redland.name")
            {
                icon.sprite = backyardIcon;
            }
            else if (one[0] == "race.Imalona.name")
            {
                icon.sprite = imalonaIcon;
            }
            else if (one[0] == "race.Gutta.name")
            {
                icon.sprite = guttaIcon;
            }
            else if (one[0] == "race.Yanagin.name")
            {
                icon.sprite = yanaginForestIcon;
            }
            else if (one[0] == "race.MountYanagin.name")
            {
                icon.sprite = mountYanaginIcon;
            }
            else if (one[0] == "race.DoogaMine.name")
            {
                icon.sprite = doogaMineIcon;
            }
            else if (one[0] == "race.BulletRun.name")
            {
                icon.sprite = bulletRunIcon;
            }
            else if (one[0] == "race.BoodjaLake400.name")
            {
                icon.sprite = boodjaLake400Icon;
            }
            else if (one[0] == "race.BoodjaLake800.name")
            {
                icon.sprite = boodjaLake800Icon;
            }
            else if (one[0] == "race.BoodjaLake1600.name")
            {
                icon.sprite = boodjaLake1600Icon;
            }
            else if (one[0] == "race.AirStrip.name")
            {
                icon.sprite = airstripIcon;
            }
            else if (one[0] == "common.playerinfo.amateur" || one[0] == "common.playerinfo.pro" || one[0] == "common.playerinfo.revhead")
            {
                icon.sprite = skillIcon;
            }

            icon.SetNativeSize();

            // Watch it here
            // First part is for unlocking race
            // Second one is for unlocking skills
            if (one[0].StartsWith("race"))
            {
                // Race unlocks use message.unlocked_race, with the localized first and second
                // parts as its param. Other entries, such as the skill keys, use their own key
                // with no param.
                text.param = one[0].i18n() + "\n" + one[1].i18n() + "\n";
                text.Key = "message.unlocked_race";
            }
            else
            {
                text.param = null;
                text.Key = one[0];
            }
            
            time = Time.time + displayTime;

            // The sound event gets 0.7 as its last argument when the panel is opening, and 0 when
            // it is already open for a following entry.
            int openHash = Animator.StringToHash("Open");
            GM.Instance.Event(GameEventType.UI, "unlocked_race_sfx", "", anim.GetBool(openHash) ? 0.0f : 0.7f );
            anim.SetBool(openHash, true);
        }

        private void Hide()
        {
            // Clears Open only if it is set, so repeated calls from Update change nothing.
            int openHash = Animator.StringToHash("Open");
            if (anim.GetBool(openHash))
                anim.SetBool(openHash, false);
        }
    }
}
