/*
 * Drives the on-screen info panel for a speed-lap race, for the driver picked by driverIndex.
 * OnEnable reads the current race from RaceManager, switches between the duel panels and the
 * speed-trial panels, stores each driver's car colours, fills the gold, silver and bronze target
 * speeds, and subscribes to UI events. Update then hides the checkpoint-speed popup once its time
 * is up, rebuilds the position rows when the driver count changes, dims the trophies that aren't
 * the current target, and writes lap, position and best speed. Update uses the race and the colour
 * tables that OnEnable stored, so OnEnable must run while a race exists.
 */
using JALVIVIK.Vehicle;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class SpeedRaceInfoHUD : MonoBehaviour
    {
        /// <summary>
        /// Picks which entry of race.drivers this HUD reads: Player1 is index 0 and Player2 is
        /// index 1.
        /// </summary>
        public enum DriverIdx
        {
            Player1,
            Player2
        }
        
        public DriverIdx driverIndex;
        public Text lap;
        public Text lapCount;
        public Text lapTrialText;
        public Text lapTrialCount;
        public Text pos;
        public Text driverCount;
        public Text cpSpeed;
        /// <summary>
        /// Time.time at which the checkpoint-speed popup hides itself; 0 means no hide is pending.
        /// </summary>
        private float cpTimeTimer = 0;
        public Text bestSpeed;

        public RectTransform positionsLabel;
        public RectTransform positionsSection;
        public RectTransform positionListTop;
        public RectTransform positionTemplate;
        public RectTransform positionDisplayBottom;
        public GameObject targetSpeeds;
        public GameObject positionDuel;
        public GameObject lapDuel;
        public GameObject lapTrial;
        public Text goldSpeed;
        public Image goldTropy;
        public Text silverSpeed;
        public Image silverTropy;
        public Text bronzeSpeed;
        public Image bronzeTropy;

        /// <summary>
        /// Paint colour for each driver, taken from the car's "Body" part on enable and used to
        /// tint the position rows.
        /// </summary>
        private Dictionary<Driver, Color> bodyColors = new Dictionary<Driver, Color>();
        /// <summary>
        /// Stripe colour for each driver; if the car has no stripe, this holds the paint colour
        /// instead.
        /// </summary>
        private Dictionary<Driver, Color> stripeColors = new Dictionary<Driver, Color>();
        private SpeedLap race;
        /// <summary>
        /// The trial mode, as an int, that the trophies were last dimmed for; Update calls
        /// MarkTarget only when the race mode differs from it.
        /// </summary>
        private int mode;
        /// <summary>
        /// One row for each driver, made from positionTemplate by RefreshUILayout; row i shows the
        /// driver in place i.
        /// </summary>
        private List<RectTransform> positions = new List<RectTransform>();
        /// <summary>
        /// Rows are refreshed only when hudTimer.Tick() returns true, and the position number only
        /// when posTimer.Tick() returns true, rather than on every Update.
        /// </summary>
        private VTimer hudTimer = new VTimer(10);
        private VTimer posTimer = new VTimer(10);

        void OnEnable()
        {
            // Emptying the rows makes the next RefreshUILayout rebuild them, because the count no
            // longer matches the drivers.
            positions.Clear();

            if (lap == null)
            {
                VDebug.Log("OnEnable() -> lap null");
            }

            if (lapCount == null)
            {
                VDebug.Log("OnEnable() -> lapCount null");
            }

            if (pos == null)
            {
                VDebug.Log("OnEnable() -> pos null");
            }

            if (driverCount == null)
            {
                VDebug.Log("OnEnable() -> driverCount null");
            }

            if (positionsSection == null)
            {
                VDebug.Log("OnEnable() -> positionsSection null");
            }

            if (positionListTop == null)
            {
                VDebug.Log("OnEnable() -> positionListTop null");
            }

            if (positionTemplate == null)
            {
                VDebug.Log("OnEnable() -> positionTemplate null");
            }

            if (positionDisplayBottom == null)
            {
                VDebug.Log("OnEnable() -> positionDisplayBottom null");
            }

            if (cpSpeed == null)
            {
                VDebug.Log("OnEnable() -> cpSpeed null");
            }
            
            bodyColors.Clear();
            stripeColors.Clear();

            ShowCheckpointSpeed(false);
            
            if (RaceManager.Instance.Race != null)
            {
                race = (SpeedLap) RaceManager.Instance.Race;
                // DUEL shows the duel lap counter, the duel position and the position list; every
                // other mode shows the target speeds instead.
                bool raceMode = race.speedTrialMode != SpeedLap.SpeedMode.DUEL;
                targetSpeeds.SetActive(raceMode);
                
                // The lap-trial counter is hidden in PRACTICE, so it appears only in the GOLD,
                // SILVER and BRONZE style trials.
                lapTrial.SetActive(raceMode && race.speedTrialMode != SpeedLap.SpeedMode.PRACTICE);
                lapDuel.SetActive(!raceMode);
                positionDuel.SetActive(!raceMode);
                
                positionsSection.gameObject.SetActive(!raceMode);
                lapCount.text = "I " + race.numberOfLaps;
                lapTrialCount.text = "I " + race.numberOfLaps;
                driverCount.text = "I " + race.drivers.Count;
                
                // The colours were emptied just above, so they are read again from the cars on
                // each enable; drivers with no car get no entry, and their rows keep the template
                // colours.
                if (bodyColors.Count == 0)
                {
                    stripeColors.Clear();

                    foreach (Driver driver in race.drivers)
                    {
                        if (driver.car != null)
                        {
                            JALVIVIK.Vehicle.Body body = (JALVIVIK.Vehicle.Body) driver.car.Get("Body", "Root");
                            bodyColors[driver] = body.PaintColor;
                            
                            // A Stripetype of 0 means no stripe, so the stripe swatch falls back
                            // to the paint colour.
                            if (body.Stripetype != 0)
                                stripeColors[driver] = body.Stripecolor;
                            else
                                stripeColors[driver] = body.PaintColor;
                        }
                    }
                }
            }
            
            SetFixSpeeds();

            GM.OnUIEvent += ProcessUIEvent;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void Update()
        {
            if (RaceManager.Instance.Race == null)
            {
                return;
            }
            
            Driver player = GM.Instance.Player;

            // Once the 4-second display window set by ShowCheckpointSpeed has passed, the popup is
            // hidden and the timer goes back to 0.
            if (cpTimeTimer != 0)
            {
                if (Time.time > cpTimeTimer)
                {
                    ShowCheckpointSpeed(false);
                }
            }
            
            RefreshUILayout(race.drivers.Count);

            // MarkTarget stores the new mode, so dimming runs once for each mode change; in DUEL
            // there are no target trophies to dim.
            if(mode != (int) race.speedTrialMode && race.speedTrialMode != SpeedLap.SpeedMode.DUEL)
            {
                MarkTarget();
            }

            if (race != null && race.drivers.Count > (int) driverIndex)
            {
                Driver driver = race.drivers[(int) driverIndex];
                
                if (driver == null)
                {
                    return;
                }

                // Shows the lap being driven, which is laps completed plus one, capped at the race
                // total: with 3 laps and 1 done it shows 2, and with 3 done it shows 3, not 4.
                lap.text = Math.Min(driver.result.laps.Count + 1, race.numberOfLaps).ToString("0");
                lapTrialText.text = Math.Min(driver.result.laps.Count + 1, race.numberOfLaps).ToString("0");

                if (posTimer.Tick())
                {
                    // Shows "-" until the driver has passed a checkpoint, because the position has
                    // no meaning before that.
                    string posStr = driver.result.checkpoints.Count == 0 ? "-" : driver.result.position.ToString("0");
                    pos.text = posStr;
                }
                
                float raceTime = race.RaceTime;

                // The best-speed readout follows GM's player, not the driver picked by
                // driverIndex.
                if (player.result.checkpoints.Count > 0)
                {
                    bestSpeed.text = string.Format("common.carinfo.kmh".i18n(player.result.topSpeed.ToString("F2")));
                }
                else
                {
                    bestSpeed.text = "--:--";
                }
            }

            if (hudTimer.Tick())
            {
                // Outside DUEL only the player is listed; in DUEL the rows come from the race's
                // current result, so the number in row i is the place i + 1.
                Driver[] drivers = new Driver[] { player };
                
                if(race.speedTrialMode == SpeedLap.SpeedMode.DUEL)
                {
                    drivers = RaceManager.Instance.Race.GetRaceResult();
                }
                
                for (int i = 0; i < drivers.Length; i++)
                {
                    Driver driver = (Driver)drivers[i];
                    
                    // Cells are found by object name inside the row: "Num" gets the place and
                    // "Name" gets the driver's name.
                    foreach (Text text in positions[i].gameObject.GetComponentsInChildren<Text>())
                    {
                        if (text.name == "Num")
                            text.text = (i + 1).ToString();
                        else if (text.name == "Name")
                            text.text = driver.Name;
                    }
                    
                    Image[] images = positions[i].gameObject.GetComponentsInChildren<Image>();
                    
                    if(bodyColors.ContainsKey(driver))
                    {
                        foreach (Image image in images)
                        {
                            if (image.name == "CarColor")
                                image.color = bodyColors[driver];
                            else if (image.name == "StripeColor")
                                image.color = stripeColors[driver];
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the list only when the row count differs from rows. It removes every child
        /// except the four fixed layout pieces, makes one row per driver, and stacks the rows under
        /// the header. For example, with a header 40 high and rows 30 high, row 0 sits at y = -40
        /// and row 1 at y = -70, and the bottom marker goes to y = -100.
        /// </summary>
        private void RefreshUILayout(int rows)
        {
            if (positions.Count != rows)
            {
                for (int i = positionsSection.childCount - 1; i >= 0; --i)
                {
                    Transform t = positionsSection.GetChild(i);
                    if (t != positionTemplate && t != positionListTop && t != positionDisplayBottom && t != positionsLabel)
                    {
                        // Destroy takes effect at the end of the frame, so the row is first made
                        // inactive to vanish at once.
                        t.gameObject.SetActive(false);
                        Destroy(t.gameObject);
                    }
                }
                
                positions.Clear();

                Vector3 posBottom = Vector3.zero;

                for (int i = 0; i < race.drivers.Count; i++)
                {
                    RectTransform tempPosition = Instantiate<RectTransform>(positionTemplate);

                    if (tempPosition != null)
                    {
                        tempPosition.transform.SetParent(positionsSection, false);
                        tempPosition.name = "Position" + i;
                        tempPosition.anchoredPosition = new Vector2(0, -positionListTop.sizeDelta.y + (i * -positionTemplate.sizeDelta.y));
                        tempPosition.gameObject.SetActive(true);
                        positions.Add(tempPosition);

                        // After the loop this holds the y just below the last row; with no drivers
                        // it stays at zero.
                        posBottom = new Vector2(0f, tempPosition.anchoredPosition.y - positionTemplate.sizeDelta.y);
                    }
                }

                positionDisplayBottom.anchoredPosition = posBottom;
            }
        }

        /// <summary>
        /// Handles GM UI events: "checkpoint_speed" carries the speed text to show in the popup,
        /// and other events are ignored.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "checkpoint_speed")
            {
                ShowCheckpointSpeed(true, data);
            }
        }

        /// <summary>
        /// Shows or hides the checkpoint-speed popup. Showing it sets a hide time 4 seconds ahead,
        /// and hiding it sets the timer back to 0. A hide request for a popup that is already
        /// hidden returns early, so Update stops touching it once it has gone.
        /// </summary>
        private void ShowCheckpointSpeed(bool active, string speed = "")
        {
            if (cpSpeed == null || (!active && !cpSpeed.gameObject.activeSelf))
            {
                return;
            }

            cpSpeed.text = string.Format("common.carinfo.kmh".i18n(speed));
            cpSpeed.gameObject.SetActive(active);
            cpTimeTimer = active ? Time.time + 4.0f : 0;
        }
        
        /// <summary>
        /// Dims the speed text and trophy of every tier except the current target to white at 30%
        /// alpha. PRACTICE has no target, so it dims all three tiers.
        /// </summary>
        void MarkTarget()
        {
            mode = (int) race.speedTrialMode;
            
            Color tempColor = Color.white;
            tempColor.a = 0.3f;
            
            switch (race.speedTrialMode)
            {
                case SpeedLap.SpeedMode.GOLD:
                    silverSpeed.color = tempColor;
                    silverTropy.color = tempColor;
                    bronzeSpeed.color = tempColor;
                    bronzeTropy.color = tempColor;
                    break;
                
                case SpeedLap.SpeedMode.SILVER:
                    goldSpeed.color = tempColor;
                    goldTropy.color = tempColor;
                    bronzeSpeed.color = tempColor;
                    bronzeTropy.color = tempColor;
                    break;
                
                case SpeedLap.SpeedMode.BRONZE:
                    silverSpeed.color = tempColor;
                    silverTropy.color = tempColor;
                    goldSpeed.color = tempColor;
                    goldTropy.color = tempColor;
                    break;
                
                case SpeedLap.SpeedMode.PRACTICE:
                    silverSpeed.color = tempColor;
                    silverTropy.color = tempColor;
                    goldSpeed.color = tempColor;
                    goldTropy.color = tempColor;
                    bronzeSpeed.color = tempColor;
                    bronzeTropy.color = tempColor;
                    break;
            }
        }

        /// <summary>
        /// Gets the race again from RaceManager if it has changed, then fills the gold, silver and
        /// bronze labels from the race's first, second and third speed limits, formatted through
        /// the km/h localisation key.
        /// </summary>
        private void SetFixSpeeds()
        {
            if (race != RaceManager.Instance.Race)
            {
                race = (SpeedLap) RaceManager.Instance.Race;
            }

            if (race == null)
            {
                return;
            }
            
            goldSpeed.text = string.Format("common.carinfo.kmh".i18n(race.speedLimit1st.ToString()));
            silverSpeed.text = string.Format("common.carinfo.kmh".i18n(race.speedLimit2nd.ToString()));
            bronzeSpeed.text = string.Format("common.carinfo.kmh".i18n(race.speedLimit3rd.ToString()));
        }
        
        private int min(int a, int b)
        {
            return (a < b) ? a : b;
        }
    }
}
