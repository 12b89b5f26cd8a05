/*
 * Runs the player's stay in a home. Enter hooks up UI and menu handlers, and either parks the
 * player's car here or activates the car parked in this home's first slot. It also switches to the
 * Home camera, records that pose and shows a HomeUI with a walk or drive icon. A "sleep" UI event
 * starts a timed sequence in Update: the camera eases to the sleep pose over 0.8 s, the game clock
 * runs to a wake-up time with the lights off, then the camera eases back and "home_wakeup" is
 * raised. Exit undoes the handlers and UI and moves any car to the exit point.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class Home : MonoBehaviour
    {
        public string id;
        public Transform exitPosition;
        public Transform cameraSleepPosition;

        public GameObject[] lights;


        enum State
        {
            IDLE,
            PREPARE_SLEEPING,
            SLEEPING,
            FINISH_SLEEPING
        };

        private GameObject uiObj;
        private GameObject uiSleep;
        /// <summary>
        /// Current phase of the sleep sequence; Update acts only in the three phases other than
        /// IDLE.
        /// </summary>
        State state;
        private Vector3 cameraPosition;
        private Quaternion cameraRotation;

        /// <summary>
        /// Real-time window in Time.time seconds for the current phase, reset by each SetState that
        /// begins a timed phase.
        /// </summary>
        double startTime;
        double endTime;

        /// <summary>
        /// Game-clock bounds in Profile.time units between which the clock is interpolated while
        /// sleeping.
        /// </summary>
        double startClock;
        double endClock;

        private GameController gameCtrl;

        //Counter of sleep actions for Achievement SleepWell
        [System.NonSerialized]
        public static int sleepCounter = 0;

        private Driver player;
        
        public void Enter(Driver player, GameController gameCtrl)
        {
            this.gameCtrl = gameCtrl;
            this.player = player;

            GM.OnUIEvent += this.ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(this.OnMenuButtonDown);

            // A car that arrives with the player is stopped and moved into this home's parking. On
            // foot, the car parked in slot id + "_0" (e.g. "garage_0" for id "garage") becomes
            // active, if there is one.
            if (player.car != null)
            {
                player.car.GetAI().Mode = AIMode.Stop;
                ParkingManager.Instance.MoveCar(player.car.name, this.id);
            }
            else
            {
                string car = ParkingManager.Instance.GetCarForPlace(this.id + "_" + 0);
                if (!string.IsNullOrEmpty(car))
                {
                    player.SetActiveCar(car);
                }
            }

            CameraManager.Instance.SetCamera("Home");

            // The pose is recorded after switching to the Home camera, so the wake-up animation
            // returns to the Home camera view.
            cameraPosition = CameraManager.Instance.ActiveCamera.transform.position;
            cameraRotation = CameraManager.Instance.ActiveCamera.transform.rotation;

            uiObj = GM.Instance.CreateUI("HomeUI");
            // Inactive images are included (true), so both icons are found even when hidden.
            Image[] images = uiObj.GetComponentsInChildren<Image>(true);
            foreach (Image image in images)
            {
                if (image.name == "Image_Walk")
                    image.enabled = player.car == null;
                else if(image.name == "Image_Drive")
                    image.enabled = player.car != null;
            }

            state = State.IDLE;
            sleepCounter = 0;

        }

        public void Exit()
        {
            // A null player, as when Enter was never called, skips the car handling; the UI and
            // handler cleanup still run.
            if (player != null)
            {
                CarLogic car = player.car;
                if (car != null)
                {
                    // remove player car from home_parking
                    ParkingManager.Instance.RemoveCar(car.name);
                    car.SetPosition(exitPosition.position, exitPosition.rotation);
                    player.AI = AIMode.Player;
                }
            }

            if (uiObj != null)
            {
                Destroy(uiObj);
            }

            // This removes the handler Enter added; without it, UI events would still reach this
            // home after leaving.
            GM.OnUIEvent -= this.ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(this.OnMenuButtonDown);
            FocusManager.Instance.Cleanup();
        }

        public void Update()
        {
            if (state == State.PREPARE_SLEEPING)
            {
                double tick = Time.time;
                // Raw progress is elapsed time divided by the 0.8 s window, eased and clamped to
                // 0..1 by SmoothStep. For example, 0.4 s in gives 0.5.
                float t = Mathf.SmoothStep(0.0f, 1.0f,(float)((tick - startTime) / (endTime - startTime)));
                Vector3 pos = Vector3.Lerp(cameraPosition, cameraSleepPosition.position, t);
                Quaternion rot = Quaternion.Slerp(cameraRotation, cameraSleepPosition.rotation, t);


                CameraManager.Instance.SetTransform(pos, rot);
                // The strict > lets at least one frame land at or past the end, so the camera
                // reaches the sleep pose before the phase changes.
                if (Time.time > endTime)
                {
                    SetState(State.SLEEPING);
                }
            }
            else if (state == State.SLEEPING)
            {
                double tick = Time.time;
                // The clock advances linearly, not eased; Lerp clamps t, so a late frame still
                // gives exactly endClock.
                float t = (float)((tick - startTime) / (endTime - startTime));
                Profile.time = Lerp(startClock, endClock, t);

                if (Time.time > endTime)
                {
                    SetState(State.FINISH_SLEEPING);

                }
            }
            else if (state == State.FINISH_SLEEPING)
            {
                float t = Mathf.SmoothStep(0.0f, 1.0f, (float)((Time.time - startTime) / (endTime - startTime)));
                Vector3 pos = Vector3.Lerp(cameraSleepPosition.position, cameraPosition, t);
                Quaternion rot = Quaternion.Slerp(cameraSleepPosition.rotation, cameraRotation, t);

                CameraManager.Instance.SetTransform(pos, rot);
                if (Time.time > endTime)
                {
                    SetState(State.IDLE);
                    // "home_wakeup" is raised only after the state is back to IDLE and the HomeUI
                    // is visible again.
                    GM.Instance.Event(GameEventType.UI, "home_wakeup");

                }
            }
        }

        private void SetState(State newState)
        {
            state = newState;
            switch (state)
            {
                // Returning to IDLE shows the HomeUI again and destroys the sleep progress UI.
                case State.IDLE:
                    if (uiObj != null)
                        uiObj.SetActive(true);

                    if (uiSleep != null)
                    {
                        Destroy(uiSleep);
                    }

                    break;
                case State.PREPARE_SLEEPING:
                    if (uiObj != null)
                        uiObj.SetActive(false);

                    startTime = Time.time;
                    // Both camera transitions last 0.8 s; the sleeping phase uses a length worked
                    // out from the hours slept.
                    endTime = startTime + 0.8f;
                    uiSleep = GM.Instance.CreateUI("ProgressSleep");
                    break;
                case State.SLEEPING:

                    foreach (GameObject light in lights)
                    {
                        light.SetActive(false);   
                    }
                    startClock = Profile.time;

                    double day = GM.OneDay;
                    double hour = GM.OneHour;
                    // The wake-up target is chosen from GM.Instance.Clock, compared with 3, 8, 9
                    // and 15 below, while the target itself is built from Profile.time.
                    double st = GM.Instance.Clock;

                    // Ceiling rounds startClock up to the next day boundary (or keeps it if it is
                    // exactly on one). For example, startClock of 2.5 days gives 3 days plus 6
                    // hours.
                    if (st >= 3 && st < 8)
                    {
                        // wakeup at 6
                        endClock = (float)(System.Math.Ceiling(startClock / day) * day + 6.0 * hour);
                    }
                    else if (st >= 8 && st < 9)
                    {
                        // wakeup at 6
                        endClock = (float)(System.Math.Floor (startClock / day) * day + 6.0 * hour);
                    }
                    else if (st >= 9 && st < 15)
                    {
                        // wakeup at 12
                        endClock = (float)(System.Math.Floor(startClock / day) * day + 12.0 * hour);
                    }
                    else
                    { 
                        // wakeup at 0
                        endClock = (float)(System.Math.Ceiling(startClock / day) * day);
                    }

                    double diff = endClock - startClock;
                    // Real seconds are half the in-game hours slept. For example, diff of 8 hours
                    // is 8/24 of a day, times 24 gives 8, times 0.5 gives 4 s.
                    float sleepTime = (float)(diff/day * 24.0)*0.5f;

                    startTime = Time.time;
                    endTime = startTime + sleepTime;


                    // Real-time mode is enabled while the clock is driven here and disabled again
                    // when FINISH_SLEEPING starts.
                    GM.Instance.Event(GameEventType.UI, "TOD_EnableRealTimeMode");

                    break;
                case State.FINISH_SLEEPING:

                    foreach (GameObject light in lights)
                    {
                        light.SetActive(true);
                    }

                    startTime = Time.time;
                    endTime = startTime + 0.8f;

                    GM.Instance.Event(GameEventType.UI, "TOD_DisableRealTimeMode");
                    break;

            }
        }



        public void ProcessUIEvent(string eventName, string data)
        {

            if (eventName == "sleep")
            {
                // The counter is incremented before UpdateAchievements so the update sees the new
                // count.
                sleepCounter++;
                AchievementManager.Instance.UpdateAchievements();
                SetState(State.PREPARE_SLEEPING);
            }
            else if (eventName == "leave_home")
            {
                gameCtrl.SwitchMode(GameController.Mode.DRIVE, false);
            }
        }

        private void OnMenuButtonDown()
        {
            GM.Instance.ShowWindow("MainMenu", true);
        }

        /// <summary>
        /// t is clamped to 0..1, so frames past endTime never overshoot b.
        /// </summary>
        private double Lerp(double a, double b, float t)
        {
            return a + (b - a) * Mathf.Clamp01(t);
        }
    }
}
