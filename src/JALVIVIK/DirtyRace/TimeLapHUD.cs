/*
 * Drives a time-trial HUD. Update reads the race and its first driver, then writes the lap number,
 * the running, last and best lap times and a list of recent laps into Text fields. Lap times are
 * split into an AppendTime part and a two-digit hundredths part. RefreshUILayout rebuilds the list
 * rows from positionTemplate when the number of shown laps changes, and Update then fills them by
 * child Text name. Checkpoint messages arrive through ProcessUIEvent and are hidden by Update once
 * their four-second timers pass. MarkTarget fades the target medals the mode doesn't pick, and
 * SetFixTimes writes the three target times on enable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

using Rewired;

namespace JALVIVIK.DirtyRace
{
    public class TimeLapHUD : MonoBehaviour
    {
        // Best lap
        public Text lap;
        public Text lapCount;
        // Top times
        public Text actualTime;
        public Text actualTimeHundredths;
        public Text bestTime;
        public Text bestTimeHundredths;
        public Text lastTime;
        public Text lastTimeHundredths;
        public Text cpTime;
        public Text cpTimeHundredths;
        public Text cpTimeDiff;
        public Text cpTimeHundredthsDiff;
        // Timeline
        public RectTransform silverLine;
        public RectTransform bronzeLine;
        public RectTransform timeListBottom;
        // Targets
        public Text goldTime;
        public Text goldTimeHundredths;
        public Image goldTropy;
        public Text silverTime;
        public Text silverTimeHundredths;
        public Image silverTropy;
        public Text bronzeTime;
        public Text bronzeTimeHundredths;
        public Image bronzeTropy;
        // Position list
        public RectTransform timesLabel;
        /// <summary>
        /// Largest number of lap rows in the list. With more completed laps than this, the list
        /// shows only the latest this many.
        /// </summary>
        public int lapsToDisplay = 10;
        public GameObject targetTimes;
        public RectTransform positionsSection;
        public RectTransform positionListTop;
        public RectTransform positionTemplate;
        public RectTransform positionDisplayBottom;
        /// <summary>
        /// Row panels cloned from positionTemplate by RefreshUILayout. Their count is compared with
        /// the wanted row count to decide whether to rebuild.
        /// </summary>
        private List<RectTransform> positions = new List<RectTransform>();
        // Controls and display focus
        private TimeLap race;        
        private Driver player;        
        /// <summary>
        /// Trial mode last applied by MarkTarget, kept as an int. Update calls MarkTarget again
        /// whenever it differs from the race's mode.
        /// </summary>
        private int mode;
        /// <summary>
        /// Shared by every text update here and cleared before each use.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder(16);
        // Checkpoint times timer
        private float cpTimeTimer = 0;
        /// <summary>
        /// Time.time at which the checkpoint difference is hidden. 0 means no hide is pending.
        /// </summary>
        private float cpTimeDiffTimer = 0;

        private void Awake()
        {
        }

        /// <summary>
        /// Best lap read from saved results by ReadBestTime. 0 counts as no saved best.
        /// </summary>
        private float savedBestTime = 0;
        /// <summary>
        /// Becomes true only when ReadBestTime finds TIME_ATTACK with a first driver. In other
        /// modes ReadBestTime is tried again on each Update that gets that far.
        /// </summary>
        private bool bestTimeReaded = false;

        private void OnEnable()
        {
            // SetFixTimes casts RaceManager's race and reads its target limits, so a race has to
            // exist when the HUD is enabled.
            SetFixTimes();
            // With positions empty, the next RefreshUILayout rebuilds the rows unless zero rows
            // are wanted.
            positions.Clear();
            player = GM.Instance.Player;
            // Paired with the removal in OnDisable, so only an enabled HUD handles checkpoint
            // events.
            GM.OnUIEvent += ProcessUIEvent;
            // Starts with both checkpoint displays hidden. The helpers do nothing if the displays
            // are already inactive.
            ShowCheckpointTime(false, "", "");
            ShowCheckpointDiffTime(false, "", "");
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        void Update()
        {
            // The player may not exist yet when the HUD is enabled. Update keeps asking for it and
            // draws nothing until it exists.
            if (player == null)
                player = GM.Instance.Player;

            if (player == null)
                return;

            // A timer of 0 means nothing is pending. Otherwise the display is hidden once
            // Time.time passes the deadline set four seconds after it was shown.
            if (cpTimeTimer != 0 && Time.time > cpTimeTimer) ShowCheckpointTime(false, "", "");
            if (cpTimeDiffTimer != 0 && Time.time > cpTimeDiffTimer) ShowCheckpointDiffTime(false, "", "");

            // The wanted row count is the completed laps capped at lapsToDisplay. For example, 14
            // laps with lapsToDisplay 10 gives 10 rows, and 3 laps gives 3 rows.
            RefreshUILayout(((player.result.laps.Count <= lapsToDisplay) ? player.result.laps.Count : lapsToDisplay));

            // race here is the one cached by SetFixTimes or by an earlier frame. It is compared
            // with RaceManager's race only further down.
            if (race.trialMode != TimeLap.TimetrialMode.PRACTICE)
            {
                lapCount.gameObject.SetActive(true);
                stringBuilder.Clear();
                stringBuilder.Append("I ");
                stringBuilder.Concat(race.numberOfLaps);
                lapCount.text = stringBuilder.ToString();
            }
            else
                lapCount.gameObject.SetActive(false);

            // The target-times panel is hidden in TIME_ATTACK and shown in every other mode.
            targetTimes.SetActive(race.trialMode != TimeLap.TimetrialMode.TIME_ATTACK);

            // Positions section
            positionListTop.gameObject.SetActive(player.result.laps.Count != 0);
            positionDisplayBottom.gameObject.SetActive(player.result.laps.Count != 0);
            // The list header, bottom marker and label appear only after the player has completed
            // a lap.
            timesLabel.gameObject.SetActive(player.result.laps.Count != 0);

            // Without a race the rest of the frame is skipped, and the texts keep their previous
            // values.
            if (RaceManager.Instance.Race == null)
                return;
            // The cast is redone only when RaceManager's race object changes, and it expects that
            // race to be a TimeLap.
            if (race != RaceManager.Instance.Race)
                race = (TimeLap)RaceManager.Instance.Race;

            if (mode != (int)race.trialMode)
                MarkTarget();

            float ftime = 0;
            float fhundreths = 0;

            // The lap number and the running and last times come from the first driver in
            // race.drivers. The best time and the lap list come from player.
            if (race != null && race.drivers != null && race.drivers.Count > 0)
            {
                Driver drv = race.drivers[0];
                if (drv == null)
                    return;

                // Lap number
                int lapnum = drv.result.laps.Count + 1;
                // lapnum is the completed laps plus one, capped at numberOfLaps when that is
                // positive. For example, 3 laps done of 3 gives 4, shown as 3. With numberOfLaps 0
                // there is no cap.
                if (race.numberOfLaps > 0)
                    lapnum = (lapnum < race.numberOfLaps) ? lapnum : race.numberOfLaps;
                stringBuilder.Clear();
                stringBuilder.Concat(lapnum);
                lap.text = stringBuilder.ToString();

                // Actual time
                ftime = (drv.checkpointCount != 0) ? drv.Laptime : 0;
                // The running time shows 0 until the driver has passed a checkpoint.
                stringBuilder.Clear();
                stringBuilder.AppendTime(ftime, false);
                actualTime.text = stringBuilder.ToString();
                // Hundredths come from the fractional part. For example, 83.476 gives floor(0.476
                // * 100) = 47, so the hundredths text is "." followed by Concat of 47.
                fhundreths = Mathf.Floor((ftime - Mathf.Floor(ftime)) * 100f);
                stringBuilder.Clear();
                stringBuilder.Append(".");
                stringBuilder.Concat(Mathf.FloorToInt(fhundreths), 2);
                actualTimeHundredths.text = stringBuilder.ToString();

                // Last lap time
                ftime = drv.result.LastLaptime;
                // A last lap time of 0 counts as no lap yet and shows dashes.
                if (ftime != 0)
                {
                    stringBuilder.Clear();
                    stringBuilder.AppendTime(ftime, false);
                    lastTime.text = stringBuilder.ToString();
                    fhundreths = Mathf.Floor((ftime - Mathf.Floor(ftime)) * 100f);
                    stringBuilder.Clear();
                    stringBuilder.Append(".");
                    stringBuilder.Concat(Mathf.FloorToInt(fhundreths), 2);
                    lastTimeHundredths.text = stringBuilder.ToString();
                }
                else
                {
                    lastTime.text = "--:--";
                    lastTimeHundredths.text = ".--";
                }


                // Best lap time
                if (!bestTimeReaded)
                    ReadBestTime();

                // The best time starts at the saved best, or at float.MaxValue when there is none,
                // and is lowered by every lap in player.result.laps. For example, saved 62.10 with
                // laps 63.5 and 61.8 shows 61.80. With no saved best and no laps, dashes are
                // shown.
                ftime = (savedBestTime != 0) ? savedBestTime : float.MaxValue;
                if (player.result.laps.Count != 0 || ftime != float.MaxValue)
                {
                    foreach (float ft in player.result.laps)
                        ftime = (ft < ftime) ? ft : ftime;

                    stringBuilder.Clear();
                    stringBuilder.AppendTime(ftime, false);
                    bestTime.text = stringBuilder.ToString();
                    fhundreths = Mathf.Floor((ftime - Mathf.Floor(ftime)) * 100f);
                    stringBuilder.Clear();
                    stringBuilder.Append(".");
                    stringBuilder.Concat(Mathf.FloorToInt(fhundreths), 2);
                    bestTimeHundredths.text = stringBuilder.ToString();
                }
                else
                {
                    bestTime.text = "--:--";
                    bestTimeHundredths.text = ".--";
                }

                // Position list
                bool middlelap = player.result.laps.Count > lapsToDisplay;
                // With more laps than lapsToDisplay, the rows show the latest laps. For example,
                // with 14 laps and 10 rows, row i shows laps[4 + i] and is numbered 5 + i.
                // Otherwise row i shows laps[i] as lap i + 1. RefreshUILayout set the rows earlier
                // this frame from the same lap count, so the indexes stay within the list.
                for (int i = 0; i < positions.Count; i++)
                {
                    // Each row's Text children are matched by name: Num, Time and Hundredths. Any
                    // other Text in the row is left alone.
                    Text[] ctimes = positions[i].gameObject.GetComponentsInChildren<Text>();
                    ftime = (middlelap) ? player.result.laps[player.result.laps.Count - lapsToDisplay + i] : player.result.laps[i];
                    fhundreths = Mathf.Floor((ftime - Mathf.Floor(ftime)) * 100f);

                    foreach (Text t in ctimes)
                    {
                        if (t.name == "Num")
                        {
                            int mlap = (middlelap) ? player.result.laps.Count - lapsToDisplay + i + 1 : i + 1;
                            stringBuilder.Clear();
                            stringBuilder.Concat(mlap);
                            t.text = stringBuilder.ToString();
                        }
                        else if (t.name == "Time")
                        {
                            stringBuilder.Clear();
                            stringBuilder.AppendTime(ftime, false);
                            t.text = stringBuilder.ToString();
                        }
                        else if (t.name == "Hundredths")
                        {
                            stringBuilder.Clear();
                            stringBuilder.Append(".");
                            stringBuilder.Concat(Mathf.FloorToInt(fhundreths), 2);
                            t.text = stringBuilder.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// checkpoint_time data is split after 5 characters: the first 5 are the time and the rest
        /// the hundredths. checkpoint_time_diff splits after 6, and ShowCheckpointDiffTime checks
        /// the first character of that part for + or -. Data shorter than the split point makes
        /// Substring throw.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "checkpoint_time")
            {
                string time = data.Substring(0, 5);
                string hundredths = data.Substring(5);
                ShowCheckpointTime(true, time, hundredths);
            }
            else if (eventName == "checkpoint_time_diff")
            {
                string time = data.Substring(0, 6);
                string hundredths = data.Substring(6);
                ShowCheckpointDiffTime(true, time, hundredths);
            }
        }

        /// <summary>
        /// Stores the mode first, so Update does not call this again until the mode changes. Fading
        /// uses white at 0.3 alpha. PRACTICE fades all three medals. GOLD, SILVER and BRONZE fade
        /// the other two and leave their own colour as it was.
        /// </summary>
        private void MarkTarget()
        {
            mode = (int)race.trialMode;
            Color fadedColor = Color.white;
            fadedColor.a = 0.3f;
            switch (race.trialMode)
            {
                case TimeLap.TimetrialMode.PRACTICE:
                {
                    silverTime.color = fadedColor;
                    silverTimeHundredths.color = fadedColor;
                    silverTropy.color = fadedColor;
                    goldTime.color = fadedColor;
                    goldTimeHundredths.color = fadedColor;
                    goldTropy.color = fadedColor;
                    bronzeTime.color = fadedColor;
                    bronzeTimeHundredths.color = fadedColor;
                    bronzeTropy.color = fadedColor;
                } break;

                case TimeLap.TimetrialMode.GOLD:
                {
                    silverTime.color = fadedColor;
                    silverTimeHundredths.color = fadedColor;
                    silverTropy.color = fadedColor;
                    bronzeTime.color = fadedColor;
                    bronzeTimeHundredths.color = fadedColor;
                    bronzeTropy.color = fadedColor;
                } break;

                case TimeLap.TimetrialMode.SILVER:
                {
                    goldTime.color = fadedColor;
                    goldTimeHundredths.color = fadedColor;
                    goldTropy.color = fadedColor;
                    bronzeTime.color = fadedColor;
                    bronzeTimeHundredths.color = fadedColor;
                    bronzeTropy.color = fadedColor;
                } break;

                case TimeLap.TimetrialMode.BRONZE:
                {
                    goldTime.color = fadedColor;
                    goldTimeHundredths.color = fadedColor;
                    goldTropy.color = fadedColor;
                    silverTime.color = fadedColor;
                    silverTimeHundredths.color = fadedColor;
                    silverTropy.color = fadedColor;
                } break;
                
                default: break;
            }

            // A zero second-place limit hides the silver line and sets timeListBottom to y 143
            // (476 - 333). A zero third-place limit only hides the bronze line.
            if (race.timeLimit2ndBalanced == 0)
            {
                silverLine.gameObject.SetActive(false);
                timeListBottom.anchoredPosition = new Vector2(0, 476 - 333);
            }

            if (race.timeLimit3rdBalanced == 0)
            {
                bronzeLine.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds only when the row count differs from the existing rows. Rows stack down from
        /// the bottom of positionListTop: row i sits at y = -(top height + i * row height). For
        /// example, a top of 40 and rows of 30 put row 2 at -100. positionDisplayBottom goes one
        /// row height below the last row, or to zero when rows is 0.
        /// </summary>
        private void RefreshUILayout(int rows)
        {
            if (player == null)
                return;

            if (positions.Count != rows)
            {
                Vector3 lastLocalPos;
                // Clean-up
                for (int i = positionsSection.childCount - 1; i >= 0; i--)
                {
                    Transform child = positionsSection.GetChild(i);
                    // Every child except the template and the three fixed pieces counts as an old
                    // row and is removed.
                    if (child != positionTemplate && child != positionListTop && child != positionDisplayBottom && child != timesLabel)
                    {
                        // Destroy takes effect at the end of the frame, so the row is deactivated
                        // first to hide it at once.
                        child.gameObject.SetActive(false);
                        Destroy(child.gameObject);
                    }
                }
                positions.Clear();
                lastLocalPos = Vector3.zero;

                for (int i = 0; i < rows;++i)
                {
                    RectTransform panel = Instantiate<RectTransform>(positionTemplate);
                    if (panel != null)
                    {
                        // Passing false keeps the clone's local layout values rather than its
                        // world position under the new parent.
                        panel.transform.SetParent(positionsSection, false);
                        stringBuilder.Clear();
                        stringBuilder.Append("Position");
                        stringBuilder.Concat(i);
                        panel.name = stringBuilder.ToString();
                        // Placement uses sizeDelta.y of positionListTop and of the template as the
                        // header and row heights.
                        panel.anchoredPosition = new Vector2(0, -positionListTop.sizeDelta.y + i * -positionTemplate.sizeDelta.y);
                        panel.gameObject.SetActive(true);
                        positions.Add(panel);
                        lastLocalPos = new Vector2(0, panel.anchoredPosition.y - positionTemplate.sizeDelta.y);
                    }
                }

                positionDisplayBottom.anchoredPosition = lastLocalPos;
            }
        }

        /// <summary>
        /// Writes the gold, silver and bronze limits into pairs of Text fields. times holds the
        /// pairs side by side, so entries i*2 and i*2+1 are the whole-time and hundredths texts for
        /// limit i. Each pass also writes to actualTime, so after the loop it shows the bronze
        /// limit until Update overwrites it.
        /// </summary>
        private void SetFixTimes()
        {
            if (race != RaceManager.Instance.Race)
                race = (TimeLap)RaceManager.Instance.Race;
            
            Text[] times = { goldTime, goldTimeHundredths, silverTime, silverTimeHundredths, bronzeTime, bronzeTimeHundredths };            
            float[] timese = { race.timeLimit1stBalanced, race.timeLimit2ndBalanced, race.timeLimit3rdBalanced };
            for (int i = 0; i < 3; i++)
            {
                Text part1 = times[i * 2];
                Text part2 = times[i * 2 + 1];
                float time = timese[i];

                stringBuilder.Clear();
                stringBuilder.AppendTime(time, false);
                string stime = stringBuilder.ToString();
                actualTime.text = stime;
                part1.text = stime;
                float hundredths = Mathf.Floor((time - Mathf.Floor(time)) * 100f);                
                stringBuilder.Clear();
                stringBuilder.Append(".");
                stringBuilder.Concat(Mathf.FloorToInt(hundredths), 2);
                stime = stringBuilder.ToString();
                actualTimeHundredths.text = stime;
                part2.text = stime;
            }
        }

        /// <summary>
        /// Runs only in TIME_ATTACK with a first driver. It scans the saved results from
        /// GetAvailableRaces(true) for the same race and trackID and takes BestLaptime. If several
        /// match, the last one wins. If none match, savedBestTime stays unchanged.
        /// </summary>
        private void ReadBestTime()
        {
            if (race != null && race.trialMode == TimeLap.TimetrialMode.TIME_ATTACK && race.drivers != null && race.drivers.Count > 0)
            {
                Driver drv = race.drivers[0];
                if (drv == null)
                    return;

                foreach (RaceResult res in RaceManager.Instance.GetAvailableRaces(true))
                {
                    if (res.race == drv.result.race && res.trackID == drv.result.trackID)
                    {
                        savedBestTime = res.BestLaptime;
                    }
                }

                bestTimeReaded = true;
            }
        }

        /// <summary>
        /// Hiding something already hidden returns early. Showing sets a four-second timer, and
        /// hiding resets the timer to 0 so Update stops checking it.
        /// </summary>
        private void ShowCheckpointTime(bool active, string time = "", string hundredths = "")
        {
            if (cpTime == null || cpTimeHundredths == null)
                return;

            if (!active && !cpTime.gameObject.activeSelf && !cpTimeHundredths.gameObject.activeSelf)
                return;

            cpTime.text = time;
            cpTime.gameObject.SetActive(active);
            cpTimeHundredths.text = hundredths;
            cpTimeHundredths.gameObject.SetActive(active);
            cpTimeTimer = (active) ? Time.time + 4f : 0;
        }

        private void ShowCheckpointDiffTime(bool active, string time = "", string hundredths = "")
        {
            if (cpTimeDiff == null || cpTimeHundredthsDiff == null)
                return;

            if (!active && !cpTimeDiff.gameObject.activeSelf && !cpTimeHundredthsDiff.gameObject.activeSelf)
                return;

            // A time starting with "+" is shown in red, one starting with "-" in green, and
            // anything else, including the empty hide call, in white.
            if (time.StartsWith("+"))
            {
                cpTimeDiff.color = Color.red;
                cpTimeHundredthsDiff.color = Color.red;
            }
            else if (time.StartsWith("-"))
            {
                cpTimeDiff.color = Color.green;
                cpTimeHundredthsDiff.color = Color.green;
            }
            else
            {
                cpTimeDiff.color = Color.white;
                cpTimeHundredthsDiff.color = Color.white;
            }

            cpTimeDiff.text = time;
            cpTimeDiff.gameObject.SetActive(active);
            cpTimeHundredthsDiff.text = hundredths;
            cpTimeHundredthsDiff.gameObject.SetActive(active);
            cpTimeDiffTimer = (active) ? Time.time + 4f : 0;
        }
    }
}
