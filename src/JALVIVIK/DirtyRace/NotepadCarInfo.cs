/*
 * Fills a car card with a car's brand, motor, stats, cargo, owner and value, and offers selling
 * it, selecting it or marking it as the mission's car. Assigning Car or enabling the card runs
 * Set. Set clears the text fields, falls back to the player's car when given null, reads the car's
 * Body, Motor and Stats parts, and sets the sell button and mission badge from the active mission.
 * While enabled, the card handles GM UI events that open the sell dialog, carry out the sale,
 * refresh the mass and hide the card. It joins FocusManager as its own focus layer in garage mode,
 * or as an extra canvas group on the current layer otherwise. The close paths here all go through
 * HideNotepad.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class NotepadCarInfo : MonoBehaviour, IFocusHandler
    {
        public Button sellButton;

        public Text typeText;

        public Text yearText;

        public Text motorText;

        public Text motorSerialText;

        public Text licenseText;

        public Text ownerText;

        public Text addressText;

        public Text mileageText;

        public Text fuelText;

        public Text speedText;

        public Text powerText;

        public Text racepointsText;

        public Text valueText;

        public Text cargoText;

        public Text massText;

        public Button missionCarButton;

        public Text cargoWeightLimitText;

        public Text cargoSizeLimitText;

        public Text sellText;

        public Text missionText;

        public Image projectcarBadge;

        public RectTransform cardTransform;

        /// <summary>
        /// Sell label colour as set up on the prefab, captured in Awake so it can be restored after
        /// dimming.
        /// </summary>
        private Color activeTextColor;

        /// <summary>
        /// The same colour with alpha 0.4, used when selling is blocked; a white label (1,1,1,1)
        /// becomes (1,1,1,0.4).
        /// </summary>
        private Color inactiveTextColor;

        private CarLogic car;

        /// <summary>
        /// Assigning redraws the whole card through Set; assigning null shows the player's current
        /// car instead.
        /// </summary>
        public CarLogic Car
        {
            get => car;
            set => Set(value);
        }

        private CanvasGroup canvasGroup;

        /// <summary>
        /// Fixed once in Awake from the game mode, so OnEnable and OnDisable always take matching
        /// focus branches for this instance.
        /// </summary>
        private bool standaloneLayer;

        void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
            standaloneLayer = GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE;
            activeTextColor = sellText.color;
            inactiveTextColor = activeTextColor;
            inactiveTextColor.a = 0.4f;
        }

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            // Redraws from current data each time the card is shown; if Car was never assigned,
            // car is null here and Set falls back to the player's car.
            Set(car);
            // As its own layer the card registers with FocusManager, shows submit/cancel hints at
            // the bottom right and asks for initial focus; FindFocus on this class answers by
            // focusing the sell button.
            if (standaloneLayer)
            {
                FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight,
                    Hint.Orientation.Horizontal,
                    HintID.SubmitCancel);
                FocusManager.Instance.FindFocus(this);
            }
            else
            {
                FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, gameObject);
            }
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            if (standaloneLayer)
            {
                // Mirrors the branch taken in OnEnable, removing the card from the same place it
                // was added.
                FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            }
            else
            {
                FocusManager.Instance.SubtractCanvasGroupFromActiveLayer(this, gameObject);
            }
        }

        /// <summary>
        /// 重置信息
        /// </summary>
        private void Clear()
        {
            typeText.text = "";
            yearText.text = "";
            motorText.text = "";
            motorSerialText.text = "";
            licenseText.text = "";
            ownerText.text = "";
            mileageText.text = "";
            fuelText.text = "";
            speedText.text = "";
            powerText.text = "";
            racepointsText.text = "";
            valueText.text = "";
            cargoText.text = "";
            massText.text = "";
            cargoWeightLimitText.text = "";
            cargoSizeLimitText.text = "";
        }

        /// <summary>
        /// Rebuilds the card from scratch: every field is blanked first, so a missing part leaves
        /// its fields empty rather than showing the previous car's values.
        /// </summary>
        private void Set(CarLogic newCar)
        {
            Clear();

            car = newCar;
            // If the player has no car either, car stays null and the else branch below hides both
            // buttons.
            if (car == null)
            {
                car = GM.Instance.Player.car;
            }

            sellButton.gameObject.SetActive(true);
            if (car != null)
            {
                if (sellButton != null)
                {
                    // Selling is blocked only when a mission exists and its AllowToSell rejects
                    // this car; with no mission the button is enabled and its label is drawn in
                    // full colour.
                    if (MissionControl.Instance.Mission != null && !MissionControl.Instance.Mission.AllowToSell(car))
                    {
                        sellButton.interactable = false;
                        sellText.color = inactiveTextColor;
                    }
                    else
                    {
                        sellButton.interactable = true;
                        sellText.color = activeTextColor;
                    }
                }

                typeText.text = ("vcomp.brand." + car.carBrand).i18n();
                // Mass is shown with one decimal, so 1234.56 becomes "1234.6" inside the localized
                // kg string.
                massText.text = "common.carinfo.kg".i18n(car.Mass.ToString("F1"));
                valueText.text = I18n.Currency(car.SellPrice);

                // Parts are looked up by name and may be absent; each block fills only its own
                // fields.
                Body body = (Body)car.Get("Body");
                if (body != null)
                {
                    cargoWeightLimitText.text = "common.carinfo.kg".i18n(I18n.Number(car.CargoMassCapacity));
                    cargoSizeLimitText.text = $"{I18n.Number(car.CargoSpaceCapacity)} Unit";
                    var count = body.GetCargoItemsCount();
                    // An empty cargo hold shows "-"; otherwise the item count goes into the
                    // localized items string.
                    cargoText.text = count == 0 ? "-" : "common.carinfo.items".i18n(count);
                }

                Motor motor = (Motor)car.Get("Motor");
                if (motor != null)
                {
                    motorText.text = ("vcomp.name." + motor.name).i18n();
                    motorSerialText.text = "E-" + motor.serial;
                    // fuelEconomy is scaled by 1000 and shown with one decimal, e.g. 0.0085 gives
                    // "8.5L/100 Km".
                    fuelText.text = (motor.fuelEconomy * 1000f).ToString("F1") + "L/100 Km";
                    // ActualHP is shown once the motor is initialised, otherwise the base HP; both
                    // are rounded to whole numbers.
                    powerText.text = "common.carinfo.hp".i18n(motor.Inited ? motor.ActualHP.ToString("F0") : motor.HP.ToString("F0"));
                }

                Stats stats = (Stats)car.Get("Stats");
                if (stats != null)
                {
                    yearText.text = stats.ModelYear.ToString("0");
                    licenseText.text = stats.NumberPlate;
                    mileageText.text = I18n.Number(stats.Mileage) + " Km";
                    speedText.text = "common.carinfo.kmh".i18n(stats.TopSpeed.ToString("F0"));
                    racepointsText.text = stats.RacePoints.ToString("0") + " Pts";
                }

                // Both start hidden. With a mission: if this car is the mission car, the badge is
                // shown and the plate is recorded when none is stored yet; if another car is
                // already chosen, the mark button stays hidden; if no car is chosen yet, the mark
                // button is offered.
                missionCarButton.gameObject.SetActive(false);
                projectcarBadge.enabled = false;
                if (MissionControl.Instance.Mission != null)
                {
                    Mission mission = MissionControl.Instance.Mission;
                    if (mission.missionCar == car.name)
                    {
                        missionCarButton.gameObject.SetActive(false);
                        projectcarBadge.enabled = true;
                        if (stats != null && string.IsNullOrEmpty(mission.activeCarLicense))
                        {
                            mission.activeCarLicense = stats.NumberPlate;
                        }
                    }
                    else if (!string.IsNullOrEmpty(mission.missionCar))
                    {
                        missionCarButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        missionCarButton.gameObject.SetActive(true);
                    }
                }

                var owner = GM.Instance.GetOwner(car);
                if (owner != null)
                {
                    ownerText.text = owner.Name;
                    addressText.text = owner.Address;
                }
            }
            else
            {
                sellButton.gameObject.SetActive(false);
                missionCarButton.gameObject.SetActive(false);
            }

            // Links left/right navigation between the two buttons only when both are usable.
            // Navigation is a struct, so each one is copied, changed and assigned back.
            if (missionCarButton.gameObject.activeSelf && sellButton.interactable)
            {
                var nav = missionCarButton.navigation;
                nav.selectOnRight = sellButton;
                missionCarButton.navigation = nav;
                nav = sellButton.navigation;
                nav.selectOnLeft = missionCarButton;
                sellButton.navigation = nav;
            }
        }

        /// <summary>
        /// 移动列表位置
        /// </summary>
        public void RepositionTo(bool left)
        {
            // Only the x of the anchored position changes (560 for left, 2000 otherwise); y is
            // kept.
            Vector2 tempVector2 = cardTransform.anchoredPosition;
            if (left)
            {
                tempVector2.x = 560f;
            }
            else
            {
                tempVector2.x = 2000f;
            }
            cardTransform.anchoredPosition = tempVector2;
        }

        /// <summary>
        /// 点击关闭时隐藏
        /// </summary>
        public void HideNotepad()
        {
            FocusManager.Instance.RemoveHints();
            // Hints are removed before the "notepad_hided" event is raised, and the window is then
            // hidden by this GameObject's name.
            GM.Instance.Event(GameEventType.UI, "notepad_hided");
            GM.Instance.HideWindow(name);
        }

        /// <summary>
        /// 点击卖车
        /// </summary>
        public void OnSell()
        {
            if (car != null)
            {
                // Raises only a request; this class handles "charlie_sellcar" in ProcessUIEvent by
                // showing the price dialog, and the sale itself runs on "sell_activecar".
                GM.Instance.Event(GameEventType.UI, "charlie_sellcar", car.name);
            }
        }

        /// <summary>
        /// 点击选车
        /// </summary>
        public void OnSelect()
        {
            if (car != null)
            {
                GM.Instance.Event(GameEventType.UI, "use_selected_car", car.name);
            }
            // The card closes whether or not a car was set.
            HideNotepad();
        }

        /// <summary>
        /// Does nothing without an active mission. A suitable car (checked by name, brand, body
        /// class and variant) becomes the mission car with its plate recorded, and Set redraws the
        /// card so the badge appears and the mark button hides. An unsuitable car plays a fail
        /// sound and opens a dialog instead.
        /// </summary>
        public void MarkAsMissionCar()
        {
            if (MissionControl.Instance.Mission != null)
            {
                Mission mission = MissionControl.Instance.Mission;
                var body = (Body)car.Get("Body");
                if (mission.isCarSuitable(car.name, car.carBrand, body.bodyClass, body.bodyVariant))
                {
                    mission.missionCar = car.name;
                    var stats = (Stats)car.Get("Stats");
                    if (stats != null)
                    {
                        mission.activeCarLicense = stats.NumberPlate;
                    }

                    Set(car);
                }
                else
                {
                    AudioManager.Instance.PlaySound("sfx.ui.fail");
                    GM.Instance.Dialog("charlie", "car_not_suitable");
                }
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            // car is null only when Set found neither an assigned car nor a player car; every
            // event is ignored then.
            if (car == null) { return; }

            Mission mission = MissionControl.Instance.Mission;
            switch (eventName)
            {
                case "charlie_sellcar":
                    GM.Instance.DialogClear();
                    GM.Instance.DialogWithParam("Charlie", "charlie_sellcarinfo", car.SellPrice);
                    break;
                case "sell_activecar":
                    // With no mission, or one that allows the sale, the steps run in order: log
                    // the action, credit the price, update the price record, refresh achievements,
                    // delete the car, add 3 dealer points and show the main icons.
                    if (mission == null || (mission != null && mission.AllowToSell(car, true)))
                    {
                        Profile.Instance.AddAction($"Sold car {car.name}");
                        // The price is read once, before DeleteCar, and used for both the balance
                        // and the record.
                        double price = car.SellPrice;
                        GM.Instance.Player.Balance += price;
                        // Keeps the larger value: a stored 3000 and a sale at 5000 leave 5000.
                        Profile.Instance.mostExpensiveCar = Profile.Instance.mostExpensiveCar > price ? Profile.Instance.mostExpensiveCar : price;
                        AchievementManager.Instance.UpdateAchievements();

                        GM.Instance.Player.DeleteCar(car.name);
                        GM.Instance.Player.DealerPoints += 3;

                        GM.Instance.Event(GameEventType.UI, "show_mainicons");
                    }
                    // The card closes even when the mission refuses the sale.
                    HideNotepad();
                    break;
                case "update_weight":
                    if (car != null)
                    {
                        massText.text = "common.carinfo.kg".i18n(car.Mass.ToString("F1"));
                    }
                    break;
                case "hide_notepad": 
                    HideNotepad();
                    break;
                case "Show":
                    // Opening any of these four other panels closes this card.
                    if (data == "Playerinfo" || data == "ProgressCard" || data == "Newspaper" || data == "MissionInfo")
                    {
                        HideNotepad();
                    }
                    break;
            }
        }

        private void OnMenuButtonDown()
        {
            HideNotepad();
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Answers focus requests only as a standalone layer; on a shared layer it reports
            // UNIMPLEMENTED.
            if (!standaloneLayer) { return FindFocusResult.UNIMPLEMENTED; }
            if (sellButton != null)
            {
                FocusManager.Instance.SetFocus(sellButton.gameObject);
                return FindFocusResult.SUCCESS;
            }
            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            // CanvasGroup.interactable switches all selectables under the card on or off at once.
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            // GetComponentInParent checks the object itself and then its parents, so an object
            // under a nested CanvasGroup finds that group and does not count as belonging to this
            // card.
            var cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            var cg = obj.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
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
