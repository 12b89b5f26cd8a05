/*
 * Shows the running race time, split into a whole-seconds string and a hundredths string, along
 * with two popups driven by GM UI events: the checkpoint time and the difference from a reference
 * time. Each popup hides itself 4 seconds after it is shown, using its own timer, which Update
 * checks every frame. The public result field freezes the clock: it is -1 while the race runs
 * live, and any other value is shown in place of the race time.
 */
using JALVIVIK.Vehicle;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class StreetRaceInfoHUD : MonoBehaviour {
        public Text actualTime;
        public Text actualTimeHundredths;
        public Text cpTime;
        public Text cpTimeHundredths;
        public Text cpTimeDiff;
        public Text cpTimeHundredthsDiff;
        /// <summary>
        /// Time.time at which the checkpoint-time popup hides; 0 means no hide is pending, and
        /// cpTimeDiffTimer works the same way for the difference popup.
        /// </summary>
        private float cpTimeTimer = 0;
        private float cpTimeDiffTimer = 0;
        public float result = -1;

        /// <summary>
        /// One builder is reused every frame for the time strings.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder(16);
        
        void OnEnable()
        {
            if (actualTime == null)
            {
                VDebug.Log("actualTime null");
            }

            if (actualTimeHundredths == null)
            {
                VDebug.Log("actualTimeHundredths null");
            }

            if (cpTime == null)
            {
                VDebug.Log("cpTime null");
            }

            if (cpTimeHundredths == null)
            {
                VDebug.Log("cpTimeHundredths null");
            }

            if (cpTimeDiff == null)
            {
                VDebug.Log("cpTimeDiff null");
            }

            if (cpTimeHundredthsDiff == null)
            {
                VDebug.Log("cpTimeHundredthsDiff null");
            }

            ShowCheckpointTime(false);
            ShowCheckpointDiffTime(false);
            GM.OnUIEvent += ProcessUIEvent;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        void Update()
        {
            if (RaceManager.Instance.Race == null)
            {
                return;
            }

            if (cpTimeTimer != 0)
            {
                if (Time.time > cpTimeTimer)
                {
                    ShowCheckpointTime(false);
                }
            }

            if (cpTimeDiffTimer != 0)
            {
                if (Time.time > cpTimeDiffTimer)
                {
                    ShowCheckpointDiffTime(false);
                }
            }
            
            float raceTime;

            if (result == -1)
            {
                raceTime = RaceManager.Instance.Race.RaceTime;
            }
            else
            {
                raceTime = result;
            }
            
            // Takes the fraction of a second as whole hundredths, without rounding: 83.456 gives
            // 0.456 × 100 = 45.6, which becomes 45, so ".45" is shown.
            float hundredths = Mathf.Floor((raceTime - Mathf.Floor(raceTime)) * 100);

            actualTime.text = stringBuilder.GetTimeString(raceTime);
            
            // The builder is cleared first because the call above also used it.
            stringBuilder.Clear();
            stringBuilder.Append(".");
            stringBuilder.Concat((int)hundredths, 2);
            actualTimeHundredths.text = stringBuilder.ToString();
        }

        /// <summary>
        /// The event data is a single string that is split by position. For "checkpoint_time", the
        /// first 5 characters are the main time and the rest are the hundredths. For
        /// "checkpoint_time_diff", the first 6 characters leave room for a sign. Substring throws
        /// if data is shorter than these lengths.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "checkpoint_time")
            {
                string cpTimeResult = data.Substring(0, 5);
                string cpTimeHundredthsResult = data.Substring(5);
            
                ShowCheckpointTime(true, cpTimeResult, cpTimeHundredthsResult);
                return;
            }
            
            if (eventName == "checkpoint_time_diff")
            {
                string cpTimeDiffResult = data.Substring(0, 6);
                string cpTimeHundredthsDiffResult = data.Substring(6);

                ShowCheckpointDiffTime(true, cpTimeDiffResult, cpTimeHundredthsDiffResult);
            }
        }
        
        private void ShowCheckpointTime(bool active, string time = "", string hundredths = "")
        {
            if (cpTime == null || cpTimeHundredths == null || (!active && !cpTime.gameObject.activeSelf && !cpTimeHundredths.gameObject.activeSelf))
            {
                return;
            }

            cpTime.text = time;
            cpTime.gameObject.SetActive(active);
            cpTimeHundredths.text = hundredths;
            cpTimeHundredths.gameObject.SetActive(active);
            cpTimeTimer = active ? Time.time + 4.0f : 0;
        }

        private void ShowCheckpointDiffTime(bool active, string time = "", string hundredths = "")
        {
            if (cpTimeDiff == null || cpTimeHundredthsDiff == null || (!active && !cpTimeDiff.gameObject.activeSelf && !cpTimeHundredthsDiff.gameObject.activeSelf))
            {
                return;
            }

            // A leading "+" colours the difference green and anything else red; hide calls pass
            // "", so they set red on the way out.
            if (time.StartsWith("+"))
            {
                cpTimeDiff.color = Color.green;
                cpTimeHundredthsDiff.color = Color.green;
            }
            else
            {
                cpTimeDiff.color = Color.red;
                cpTimeHundredthsDiff.color = Color.red;
            }

            cpTimeDiff.text = time;
            cpTimeDiff.gameObject.SetActive(active);
            cpTimeHundredthsDiff.text = hundredths;
            cpTimeHundredthsDiff.gameObject.SetActive(active);
            cpTimeDiffTimer = active ? Time.time + 4.0f : 0;
        }
    }
}
