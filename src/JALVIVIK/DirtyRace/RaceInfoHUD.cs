/*
 * Drives the in-race HUD every frame. When a new race appears, it finds the player's driver slot
 * and caches each car's body and stripe colours. It then refreshes the lap, position, race time
 * and best lap, and on throttled ticks rewrites the standings list. RefreshUILayout rebuilds one
 * standings row per driver from positionTemplate whenever the row count changes, and Update then
 * fills those rows in standing order. Checkpoint split and difference labels appear when
 * GM.OnUIEvent delivers a checkpoint event, and Update hides them four seconds later.
 */
using System.Collections.Generic;
using System.Text;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
    public class RaceInfoHUD : MonoBehaviour {
        // Time
        public Text lap;
        public Text lapCount;
        public Text pos;
        public Text driverCount;

        public Text actualTime;
        public Text actualTimeHundredths;
        public Text cpTime;
        public Text cpTimeHundredths;
        public Text cpTimeDiff;
        public Text cpTimeHundredthsDiff;

        /// <summary>
        /// Time.time at which each checkpoint label pair hides. A value of 0 means nothing is
        /// pending, which stops Update from re-hiding labels every frame.
        /// </summary>
        private float cpTimeTimer;
        private float cpTimeDiffTimer;

        public Text bestTime;
        public Text bestTimeHundredths;

        // Position
        public RectTransform positionsLabel;
        public RectTransform positionsSection;
        public RectTransform positionListTop;
        public RectTransform positionTemplate;
        public RectTransform positionDisplayBottom;

        /// <summary>
        /// Filled from each driver's car Body part. Drivers without a car get no entry, so their
        /// standings rows keep the template colours.
        /// </summary>
        private Dictionary<Driver, Color> bodyColors = new Dictionary<Driver, Color>();
        private Dictionary<Driver, Color> stripeColors = new Dictionary<Driver, Color>();

        private Race race;

        /// <summary>
        /// Index of the player in race.drivers. It keeps its previous value, starting at 0, when no
        /// driver is flagged isPlayer.
        /// </summary>
        private int driverIndex;

        // Do not instantiate this (garbage collection), instead set a capacity
        private StringBuilder stringBuilder = new StringBuilder(16);

        private List<RectTransform> positions = new List<RectTransform>();

        /// <summary>
        /// The standings and the position label are rewritten only when these timers tick, while
        /// the lap and time labels update every frame.
        /// </summary>
        private VTimer hudTimer = new VTimer(10);
        private VTimer posTimer = new VTimer(10);

        private void OnEnable() {
            // Reset
            positions.Clear();
            bodyColors.Clear();
            stripeColors.Clear();

            // Hides both checkpoint label pairs unless they are already hidden.
            ShowCheckpointTime(false);
            ShowCheckpointDiffTime(false);

            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable() {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void Update() {
            // If no race or no delta time; e.g. paused game, exit
            if (RaceManager.Instance.Race == null || Time.deltaTime == 0) {
                return;
            }

            // Set the driver's index
            if (race != RaceManager.Instance.Race) {
                race = RaceManager.Instance.Race;

                // Uses Unity's implicit bool on the Race object. The player search stops at the
                // first driver flagged isPlayer.
                if (race) {
                    for (int i = 0; i < race.drivers.Count; ++i) {
                        if (RaceManager.Instance.Race.drivers[ i ].isPlayer) {
                            driverIndex = i;
                            break;
                        }
                    }
                    lapCount.text = "I " + race.numberOfLaps;
                    driverCount.text = "I " + race.drivers.Count;

                    // Colours are read only while the map is empty, which happens once per enable.
                    if (bodyColors.Count == 0) // Initialize
                    {
                        stripeColors.Clear();
                        foreach (Driver d in race.drivers) {
                            if (d.car != null) {
                                Vehicle.Body paint = (Vehicle.Body)d.car.Get("Body", "Root");
                                bodyColors[ d ] = paint.PaintColor;
                                // Cars with stripe type 0 reuse the body colour, so their stripe
                                // swatch matches the body.
                                if (paint.Stripetype != 0) {
                                    stripeColors[ d ] = paint.Stripecolor;
                                }
                                else {
                                    stripeColors[ d ] = paint.PaintColor;
                                }
                            }
                        }
                    }
                }
            }

            // Each checkpoint pair hides once its four-second deadline has passed.
            if (cpTimeTimer != 0 && Time.time > cpTimeTimer) {
                ShowCheckpointTime(false);
            }

            if (cpTimeDiffTimer != 0 && Time.time > cpTimeDiffTimer) {
                ShowCheckpointDiffTime(false);
            }

            RefreshUILayout(race.drivers.Count);

            if (race != null && race.drivers.Count > driverIndex) {
                /* Lap */
                Driver player = race.drivers[ driverIndex ];
                if (player == null) {
                    return;
                }

                stringBuilder.Clear();
                // Shows the lap in progress, capped at the race length. With 3 laps and 2
                // completed it shows 3, and after all 3 are completed, min(4, 3) still shows 3.
                stringBuilder.Concat(min(player.result.laps.Count + 1, race.numberOfLaps));
                lap.text = stringBuilder.ToString();

                /* Position */
                if (posTimer.Tick()) {
                    // A position of 0 is shown as 1.
                    int playerPos = player.result.position != 0 ? player.result.position : 1;
                    stringBuilder.Clear();
                    stringBuilder.Concat(playerPos);
                    pos.text = stringBuilder.ToString();
                }

                /* Actual time */
                float actualTimeSeconds = race.RaceTime;
                stringBuilder.Clear();
                stringBuilder.AppendTime(actualTimeSeconds);
                actualTime.text = stringBuilder.ToString();

                // Hundredths come from the fractional part of the time: 83.456 s gives floor(0.456
                // * 100) = 45, shown after a dot.
                int actualTimeHundredthsFloat = (int)Mathf.Floor((actualTimeSeconds - Mathf.Floor(actualTimeSeconds)) * 100);
                stringBuilder.Clear();
                stringBuilder.Append(".");
                stringBuilder.Concat(actualTimeHundredthsFloat, 2);
                actualTimeHundredths.text = stringBuilder.ToString();

                /* Best lap */
                Driver driver = GM.Instance.Player;
                if (driver.result.laps.Count != 0) {
                    float bestTimeSeconds = float.MaxValue;

                    foreach (float time in driver.result.laps) {
                        bestTimeSeconds = time < bestTimeSeconds ? time : bestTimeSeconds;
                    }

                    stringBuilder.Clear();
                    stringBuilder.AppendTime(bestTimeSeconds);
                    bestTime.text = stringBuilder.ToString();

                    int bestTimeHundredthsFloat = (int)Mathf.Floor((bestTimeSeconds - Mathf.Floor(bestTimeSeconds)) * 100);
                    stringBuilder.Clear();
                    stringBuilder.Append(".");
                    stringBuilder.Concat(bestTimeHundredthsFloat, 2);
                    bestTimeHundredths.text = stringBuilder.ToString();
                }
                else {
                    bestTime.text = "--:--";
                    bestTimeHundredths.text = ".--";
                }
            }

            /* Position Overview */
            if (hudTimer.Tick()) {
                // Row i receives the i-th driver from GetRaceResult and is numbered i + 1. Earlier
                // in this frame, RefreshUILayout sized positions to race.drivers.Count.
                Driver[] activeDrivers = RaceManager.Instance.Race.GetRaceResult();

                for (int i = 0; i < activeDrivers.Length; ++i) {
                    Driver driver = activeDrivers[ i ];

                    foreach (Text text in positions[ i ].gameObject.GetComponentsInChildren<Text>()) {
                        if (text.name == "Num") {
                            stringBuilder.Clear();
                            stringBuilder.Concat(i + 1);
                            text.text = stringBuilder.ToString();
                        }
                        else if (text.name == "Name") {
                            text.text = driver.Name;
                        }
                    }

                    var images = positions[ i ].gameObject.GetComponentsInChildren<Image>();

                    // Drivers with no cached colour leave the row's CarColor and StripeColor
                    // images unchanged.
                    if (bodyColors.ContainsKey(driver)) {
                        foreach (Image image in images) {
                            if (image.name == "CarColor") {
                                image.color = bodyColors[ driver ];
                            }
                            else if (image.name == "StripeColor") {
                                image.color = stripeColors[ driver ];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the standings rows only when their count differs from rows. The row loop itself
        /// runs to race.drivers.Count, which is the same value Update passes.
        /// </summary>
        private void RefreshUILayout(int rows) {
            if (positions.Count != rows) {
                // Don't start instantiating the template until we don't need to rely on it
                // Set here because we may not have access to the important variable (race) until
                // we update this.

                // Depopulate the Layout and the list
                for (int c = positionsSection.childCount - 1; c >= 0; --c) {
                    Transform child = positionsSection.GetChild(c);
                    // The label, header, template and bottom piece are kept. Each old row is
                    // deactivated first so it disappears at once, because Destroy takes effect
                    // only at the end of the frame.
                    if (child != positionTemplate && child != positionListTop && child != positionDisplayBottom && child != positionsLabel) {
                        child.gameObject.SetActive(false);
                        Destroy(child.gameObject);
                    }
                }
                positions.Clear();

                Vector3 v = Vector3.zero;

                // After Depopulate, they should all be empty allowing us to start the creation of the elements
                for (int i = 0; i < race.drivers.Count; ++i) {
                    // Create new instances of Template and set them as parent.
                    RectTransform positionTrans = Instantiate(positionTemplate);
                    if (positionTrans != null) {
                        positionTrans.transform.SetParent(positionsSection, false);
                        positionTrans.name = "Position" + i;

                        // Fix Y position.
                        positionTrans.anchoredPosition = new Vector2(0,
                            -positionListTop.sizeDelta.y + i * -positionTemplate.sizeDelta.y);

                        // Set template active.
                        positionTrans.gameObject.SetActive(true);

                        // Add to "Capacity" for list.
                        positions.Add(positionTrans);

                        // Calculate final anchoredPosition, because we need it for bottomPiece.
                        v = new Vector2(0,
                            positionTrans.anchoredPosition.y - positionTemplate.sizeDelta.y);
                    }
                }

                positionDisplayBottom.anchoredPosition = v;
            }
        }

        // Event from GM, that gets time and difference of checkpoint
        public void ProcessUIEvent(string eventName, string data) {
            // The data is split at a fixed width. For checkpoint_time, the first five characters
            // are the time and the rest the hundredths, so "01:23.45" shows "01:23" and ".45". The
            // difference event keeps six characters so a leading sign stays with the time, as in
            // "+00:01" and ".20". Shorter data makes Substring throw ArgumentOutOfRangeException.
            if (eventName == "checkpoint_time") {
                string cpTime = data.Substring(0, 5);
                string cpTimeHundredths = data.Substring(5);
                ShowCheckpointTime(true, cpTime, cpTimeHundredths);
            }
            else if (eventName == "checkpoint_time_diff") {
                string cpTimeDiff = data.Substring(0, 6);
                string cpTimeHundredthsDiff = data.Substring(6);
                ShowCheckpointDiffTime(true, cpTimeDiff, cpTimeHundredthsDiff);
            }
        }

        private void ShowCheckpointTime(bool active, string time = "", string hundredths = "") {
            // Returns early when a label is unassigned, or when hiding labels that are already
            // hidden. Showing restarts the four-second deadline; hiding clears it to 0.
            if (cpTime == null || cpTimeHundredths == null || (!active && !cpTime.gameObject.activeSelf && !cpTimeHundredths.gameObject.activeSelf)) {
                return;
            }

            cpTime.text = time;
            cpTime.gameObject.SetActive(active);

            cpTimeHundredths.text = hundredths;
            cpTimeHundredths.gameObject.SetActive(active);

            cpTimeTimer = active ? Time.time + 4f : 0;
        }

        private void ShowCheckpointDiffTime(bool active, string time = "", string hundredths = "") {
            if (cpTimeDiff == null || cpTimeHundredthsDiff == null || (!active && !cpTimeDiff.gameObject.activeSelf && !cpTimeHundredthsDiff.gameObject.activeSelf)) {
                return;
            }

            // A leading plus colours the difference green, and anything else red, including the
            // empty string used when hiding.
            if (time.StartsWith("+")) {
                cpTimeDiff.color = Color.green;
                cpTimeHundredthsDiff.color = Color.green;
            }
            else {
                cpTimeDiff.color = Color.red;
                cpTimeHundredthsDiff.color = Color.red;
            }

            cpTimeDiff.text = time;
            cpTimeDiff.gameObject.SetActive(active);

            cpTimeHundredthsDiff.text = hundredths;
            cpTimeHundredthsDiff.gameObject.SetActive(active);

            cpTimeDiffTimer = active ? Time.time + 4f : 0;
        }

        private int min(int a, int b) {
            return a < b ? a : b;
        }

    }
}
