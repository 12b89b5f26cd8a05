/*
 * Drives the garage service icon bar. It enables, disables and recolours groups of service buttons
 * to match three things: the car lift's position, the player's current car and its parts, and
 * whether the active mission allows buttons. OnEnable registers with FocusManager, hides the
 * managedUI objects, sets the first button states and subscribes to GM UI events and CarLogic
 * update events, and OnDisable undoes each step. String UI events move a Down/Moving/Up lift
 * state, and a close requested while the lift is not down waits in reqClose until the lift reports
 * down. ActivePanel keeps at most one ServiceIcon panel open.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
    public class ServiceIcons : MonoBehaviour, IFocusHandler {
        public Button[] buttonset;
        public Button backButton;
        public Button carliftButton;
        public Sprite raisedIcon;
        public Sprite loweredIcon;
        /// <summary>
        /// Objects outside this bar that are hidden while it is enabled and shown again when it is
        /// disabled; null entries are skipped.
        /// </summary>
        public GameObject[] managedUI;
        public Button[] liftUpSet;
        public Button[] liftDownSet;
        public Button[] sparkSet;
        public Button[] chargeSet;
        public Button[] oilSet;
        public Button[] airSet;
        public GameObject backgroundLayer;
        /// <summary>
        /// Both colours are built once in Awake from the same grey with activeAlpha or
        /// inactiveAlpha, so changing those static alphas later does not affect an instance that
        /// has already awakened.
        /// </summary>
        private Color inactiveColor;
        private Color activeColor;
        /// <summary>
        /// Lift position as last reported by the carlift UI events; OnEnable resets it to Down.
        /// </summary>
        private State state;
        /// <summary>
        /// Set when a close is requested while the lift is not down; the carlift_position_down
        /// event then hides the bar and asks for the main icons.
        /// </summary>
        private bool reqClose;
        /// <summary>
        /// Parts of the player's car, refreshed by UpdateComponents; each is null when there is no
        /// car or the car has no such part.
        /// </summary>
        private Motor motor;
        private Ignition ignition;
        private Battery battery;
        private Tire tire;
        private ServiceIcon activePanel;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Switching from one open panel to another closes the old one first: a Paint panel gets
        /// its OnClick, and the old panel's GameObject is deactivated. Setting null skips that step
        /// and only clears the reference. The background layer shows for any non-Paint panel, and
        /// when buttons are allowed the carlift button is disabled and faded while a Paint panel is
        /// open.
        /// </summary>
        public ServiceIcon ActivePanel {
            get {
                return activePanel;
            }
            set {
                if (activePanel != null && value != null) {
                    if (activePanel.serviceType == ServiceIcon.ServiceType.Paint) {
                        activePanel.OnClick();
                    }
                    activePanel.panel.SetActive(false);
                }
                activePanel = value;
                backgroundLayer.SetActive(activePanel != null && activePanel.serviceType != ServiceIcon.ServiceType.Paint);
                Mission mission = MissionControl.Instance.Mission;
                // The carlift button is left untouched while a mission forbids buttons.
                if (mission == null || (mission != null && mission.AllowButtons())) {
                    if (value != null) {
                        carliftButton.interactable = value.serviceType != ServiceIcon.ServiceType.Paint;
                        carliftButton.transform.GetChild(0).GetComponent<Image>().color = value.serviceType == ServiceIcon.ServiceType.Paint ? inactiveColor : activeColor;
                    } else {
                        carliftButton.interactable = true;
                        carliftButton.transform.GetChild(0).GetComponent<Image>().color = activeColor;
                    }
                }
            }
        }
        public static float inactiveAlpha = 0.3f;
        public static float activeAlpha = 1f;
        private void Awake() {
            canvasGroup = transform.GetComponent<CanvasGroup>();
            activeColor = new Color(0.13333334f, 0.13333334f, 0.13333334f, activeAlpha);
            inactiveColor = new Color(0.13333334f, 0.13333334f, 0.13333334f, inactiveAlpha);
            // Going through the setter with null hides the background layer and gives the carlift
            // button full colour before the first OnEnable.
            ActivePanel = null;
        }
        /// <summary>
        /// Resets the bar to the lift-down layout each time it is shown. Charge needs a battery
        /// whose Modifier is at least maxDamage, air a tire, oil a motor, and spark a motor and
        /// ignition with the motor idle. SetButtons does nothing while a mission forbids buttons,
        /// so under such a mission only the back button, lift icon and state change here.
        /// </summary>
        private void OnEnable() {
            FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, gameObject);
            reqClose = false;
            state = State.Down;
            backButton.interactable = true;
            SetLiftIcon(true);
            SetButtons(liftUpSet, false);
            SetButtons(chargeSet, false);
            SetManagedUI(false);
            Mission mission = MissionControl.Instance.Mission;
            if (mission == null || (mission != null && mission.AllowButtons())) {
                UpdateComponents();
                if (GM.Instance.Player.car != null) {
                    SetButtons(liftDownSet, true);
                    SetButtons(chargeSet, battery != null && (battery.Modifier - battery.maxDamage) >= 0f);
                    SetButtons(airSet, tire != null);
                } else {
                    SetButtons(liftDownSet, false);
                }
                SetButtons(oilSet, motor != null);
            }
            SetButtons(sparkSet, motor != null && ignition != null && motor.state == MotorState.Idle);
            // Both events are static; these subscriptions are paired with the removals in
            // OnDisable, without which a hidden bar would keep reacting.
            GM.OnUIEvent += ProcessUIEvent;
            JALVIVIK.Vehicle.CarLogic.OnUpdateEvent += ProcessCarUpdateEvent;
        }
        private void OnDisable() {
            GM.OnUIEvent -= ProcessUIEvent;
            JALVIVIK.Vehicle.CarLogic.OnUpdateEvent -= ProcessCarUpdateEvent;
            // Restores the managed objects and closes any open panel before leaving the focus
            // layer.
            SetManagedUI(true);
            CloseActivePanel();
            FocusManager.Instance.SubtractCanvasGroupFromActiveLayer(this, gameObject);
        }
        /// <summary>
        /// Same closing steps as CloseActivePanel: a Paint panel closes through ClosePaintPanel,
        /// others through their OnClick. The field is cleared directly, so the ActivePanel setter's
        /// background and carlift-button updates do not run.
        /// </summary>
        public void Exit() {
            if (activePanel != null) {
                if (activePanel.serviceType == ServiceIcon.ServiceType.Paint) {
                    activePanel.ClosePaintPanel();
                } else {
                    activePanel.OnClick();
                }
                activePanel = null;
            }
        }
        public void OnClick() {
            CloseActivePanel();
        }
        public void CloseActivePanel() {
            if (activePanel != null) {
                if (activePanel.serviceType == ServiceIcon.ServiceType.Paint) {
                    activePanel.ClosePaintPanel();
                } else {
                    activePanel.OnClick();
                }
                activePanel = null;
            }
        }
        /// <summary>
        /// true shows raisedIcon, used while the lift is down; the default false shows loweredIcon,
        /// used once it is up. Any exception, such as a missing first child or Image, is swallowed
        /// and the sprite stays as it was.
        /// </summary>
        private void SetLiftIcon(bool raisedPic = false) {
            try {
                carliftButton.transform.GetChild(0).GetComponent<Image>().sprite = raisedPic ? raisedIcon : loweredIcon;
            } catch {
            }
        }
        private enum State {
            Down,
            Moving,
            Up
        }
        /// <summary>
        /// Handles string UI events raised through GM; names not listed here are ignored.
        /// </summary>
        private void ProcessUIEvent(string eventName, string data) {
            Mission mission;
            switch(eventName) {
                case "serviceicons_no_car":
                    SetButtons(liftDownSet, false);
                    SetButtons(liftUpSet, false);
                    SetButtons(sparkSet, false);
                    SetButtons(chargeSet, false);
                    SetButtons(oilSet, false);
                    SetButtons(airSet, false);
                    break;
                // Disables the back and lift buttons. With the lift down the bar hides at once and
                // asks for the main icons; otherwise reqClose holds the close until
                // carlift_position_down.
                case "garage_no_service":
                    backButton.interactable = false;
                    SetButtons(liftDownSet, false);
                    SetButtons(liftUpSet, false);
                    if (state == State.Down) {
                        gameObject.SetActive(false);
                        GM.Instance.Event(GameEventType.UI, "show_mainicons", "");
                    } else {
                        reqClose = true;
                    }
                    break;
                // While the lift travels, every button set and the back button are disabled.
                case "carlift_moving_up":
                    state = State.Moving;
                    backButton.interactable = false;
                    SetButtons(liftUpSet, false);
                    SetButtons(liftDownSet, false);
                    SetButtons(sparkSet, false);
                    SetButtons(chargeSet, false);
                    SetButtons(oilSet, false);
                    SetButtons(airSet, false);
                    break;
                case "carlift_moving_down":
                    state = State.Moving;
                    backButton.interactable = false;
                    SetButtons(liftDownSet, false);
                    SetButtons(liftUpSet, false);
                    SetButtons(sparkSet, false);
                    SetButtons(chargeSet, false);
                    SetButtons(oilSet, false);
                    SetButtons(airSet, false);
                    break;
                // Only liftUpSet is offered, and only while the player still has a car; the back
                // button comes back only when the mission allows buttons.
                case "carlift_position_up":
                    state = State.Up;
                    mission = MissionControl.Instance.Mission;
                    if (mission == null || (mission != null && mission.AllowButtons())) {
                        backButton.interactable = true;
                    }
                    SetButtons(liftDownSet, false);
                    SetButtons(liftUpSet, GM.Instance.Player.car != null);
                    SetLiftIcon();
                    SetButtons(chargeSet, false);
                    SetButtons(oilSet, false);
                    SetButtons(airSet, false);
                    SetButtons(sparkSet, false);
                    break;
                // Car parts are read again so the service sets match the current car. The back
                // button is enabled here whatever the mission. If a close was held, the bar
                // deactivates here, which runs OnDisable and unsubscribes before focus is
                // searched.
                case "carlift_position_down":
                    state = State.Down;
                    backButton.interactable = true;
                    SetButtons(liftUpSet, false);
                    SetButtons(liftDownSet, true);
                    SetLiftIcon(true);
                    UpdateComponents();
                    SetButtons(chargeSet, battery != null && (battery.Modifier - battery.maxDamage) >= 0f);
                    SetButtons(sparkSet, motor != null && ignition != null && motor.state == MotorState.Idle);
                    SetButtons(oilSet, motor != null);
                    SetButtons(airSet, tire != null);
                    if (reqClose) {
                        gameObject.SetActive(false);
                        GM.Instance.Event(GameEventType.UI, "show_mainicons", "");
                    }
                    FocusManager.Instance.FindFocus(this);
                    break;
                // Selling with the lift down is handled as garage_no_service; otherwise the lift
                // is sent down and the bar closes once carlift_position_down arrives.
                case "sell_activecar":
                    if (state == State.Down) { GM.Instance.Event(GameEventType.UI, "garage_no_service", ""); }
                    else {
                        GM.Instance.Event(GameEventType.UI, "carlift_down", "");
                        reqClose = true;
                    }
                    break;
                case "close_all_servicepanels":
                    CloseActivePanel();
                    break;
                case "hide_serviceicons":
                    gameObject.SetActive(false);
                    break;
            }
        }
        /// <summary>
        /// Looks up each part by name under "Root" on the player's car. The casts are explicit, so
        /// a part of another type throws instead of giving null; with no car all four become null.
        /// </summary>
        private void UpdateComponents() {
            CarLogic car = null;
            if (GM.Instance.Player.car != null) {
                car = GM.Instance.Player.car;
            }
            battery = car == null ? null : (Battery)car.Get("Battery", "Root");
            motor = car == null ? null : (Motor)car.Get("Motor", "Root");
            ignition = car == null ? null : (Ignition)car.Get("Ignition", "Root");
            tire = car == null ? null : (Tire)car.Get("Tire", "Root");
        }
        /// <summary>
        /// Reacts only to Notify commands for the player's current car, whose value carries an
        /// UpdateValue. A motor start enables the spark set only with the lift down; a motor stop
        /// disables it unless the lift is moving, when the carlift_moving events have already
        /// disabled it.
        /// </summary>
        public void ProcessCarUpdateEvent(int carId, UpdateCommand command, float value, VComponent component, SubSystem subsystem) {
            if (GM.Instance.Player.car == null || GM.Instance.Player.car.Id != carId) {
                return;
            }
            if (command == UpdateCommand.Notify) {
                switch ((UpdateValue)value) {
                    case UpdateValue.MotorStart:
                        if (state == State.Down) {
                            SetButtons(sparkSet, true);
                        }
                        break;
                    case UpdateValue.MotorStop:
                        if (state != State.Moving) {
                            SetButtons(sparkSet, false);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Does nothing for a null set or while the mission forbids buttons. Each button's
        /// interactable flag follows enable, and its first child's Image gets the active or faded
        /// grey. Its own image is reset to white, so each button needs an Image on its first child.
        /// </summary>
        private void SetButtons(Button[] buttonSet, bool enable) {
            if (buttonSet==null) {return;}
            if (MissionControl.Instance.Mission != null && !MissionControl.Instance.Mission.AllowButtons()) {
                return;
            }
            Color iconColor = enable ? activeColor : inactiveColor;
            foreach (Button button in buttonSet) {
                button.interactable = enable;
                button.transform.GetChild(0).GetComponent<Image>().color = iconColor;
                button.image.color = Color.white;
            }
        }
        /// <summary>
        /// Left as is while a mission forbids buttons.
        /// </summary>
        private void SetManagedUI(bool visible) {
            Mission mission = MissionControl.Instance.Mission;
            if (mission == null || (mission != null && mission.AllowButtons())) {
                if (managedUI != null) {
                    GameObject[] managedObjects = managedUI;
                    foreach (GameObject managedObject in managedObjects) {
                        if (managedObject != null) {
                            managedObject.SetActive(visible);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// An inactive bar reports DONOTCARE. Otherwise focus goes to the first interactable Button
        /// found by GetComponentsInChildren, which skips inactive children by default; FAIL means
        /// none is interactable.
        /// </summary>
        public FindFocusResult FindFocus(bool force) {
            if (!gameObject.activeInHierarchy) {
                return FindFocusResult.DONOTCARE;
            }
            Button[] buttons = gameObject.GetComponentsInChildren<Button>();
            if (buttons.Length != 0) {
                for (int i = 0; i < buttons.Length; i++) {
                    if (buttons[i].interactable) {
                        FocusManager.Instance.SetFocus(buttons[i].gameObject);
                        return FindFocusResult.SUCCESS;
                    }
                }
            }
            return FindFocusResult.FAIL;
        }
        /// <summary>
        /// Toggles the whole bar through its CanvasGroup, on top of the per-button flags set by
        /// SetButtons.
        /// </summary>
        public void EnableInteraction() {
            canvasGroup.interactable = true;
        }
        public void DisableInteraction() {
            canvasGroup.interactable = false;
        }
        /// <summary>
        /// A button or object belongs to this bar only when its nearest CanvasGroup, searching from
        /// itself upward, is the one on this GameObject; anything under a nested CanvasGroup does
        /// not count.
        /// </summary>
        public bool HasButton(Button button) {
            CanvasGroup componentInParent = button.gameObject.GetComponentInParent<CanvasGroup>();
            return componentInParent != null && HasCanvasGroup(componentInParent);
        }
        public bool HasObject(GameObject obj) {
            CanvasGroup componentInParent = obj.GetComponentInParent<CanvasGroup>();
            return componentInParent != null && HasCanvasGroup(componentInParent);
        }
        public bool HasCanvasGroup(CanvasGroup cg) {
            return canvasGroup == cg;
        }
        public Transform GetTransform() {
            return transform;
        }
    }
}
