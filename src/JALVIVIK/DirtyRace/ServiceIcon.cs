/*
 * Runs one service station of the garage UI. serviceType decides what it does, such as refuel from
 * a parking house, change or top up oil, fill water, set tire pressure, wash, paint, repair the
 * hull, charge the battery or set ignition timing. OnClick opens or closes the panel, and opening
 * runs the Paint or Spark setup and then UpdateValue, which reads the active car's parts into the
 * widgets and computes prices. The step and change buttons go through ModifyValue, which changes
 * the part, charges a local copy of the balance, writes it back and calls UpdateValue again. Parts
 * cached by UpdateValue or the Init methods are what ModifyValue, the pay methods and
 * ClosePaintPanel act on. Popup answers and oil-type choices arrive as UI events in
 * ProcessUIEvent, which is subscribed only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
	/// <summary>
	/// One component per service button. Lift, Newspaper and Storage have no case in UpdateValue or
	/// ModifyValue, so for them only the panel toggling in OnClick does anything.
	/// </summary>
	public class ServiceIcon : MonoBehaviour
	{
		public enum ServiceType
		{
			Fuel,
			Oil,
			Water,
			Air,
			Wash,
			Paint,
			Body,
			Battery,
			Spark,
			Lift,
			Newspaper,
			Storage,
		}

		/// <summary>
		/// Full moves every mounted tire together, and the other values target one wheel position.
		/// GetTires falls back to Full when the chosen position has no tire.
		/// </summary>
		public enum TireMode
		{
			Full,
			FL,
			FR,
			RL,
			RR,
		}

		public ServiceIcon.ServiceType serviceType;
		public GameObject panel;
		public Slider slider;
		/// <summary>
		/// Shows the active parking house's fuel stock as a fraction of its limit, next to slider,
		/// which shows the car tank's fraction.
		/// </summary>
		public Slider canSlider;
		public Text priceText;
		public Text changePriceText;

		/// <summary>
		/// Quoted prices for a full change to each oil type. The active and inactive button
		/// variants share the same text, so whichever one is visible shows the price.
		/// </summary>
		public Text changeNormalOilPriceText;
		public Text changeSportOilPriceText;
		public Text changeRacingOilPriceText;

		public Text changeNormalOilPriceText_inactive;
		public Text changeSportOilPriceText_inactive;
		public Text changeRacingOilPriceText_inactive;

		/// <summary>
		/// For each oil type exactly one of the active and _inactive objects is visible, chosen by
		/// SetOilButton from the installed oil type.
		/// </summary>
		public GameObject normalOilButton;
		public GameObject sportOilButton;
		public GameObject racingOilButton;

		public GameObject normalOilButton_inactive;
		public GameObject sportOilButton_inactive;
		public GameObject racingOilButton_inactive;

		/// <summary>
		/// UpdateValue tints this image with oilGradient and oilAlpha, both sampled at
		/// oil.Modifier.
		/// </summary>
		public Image oilColor;
		public Gradient oilGradient;
		public AnimationCurve oilAlpha;

		/// <summary>
		/// Active and _inactive tire buttons come in pairs. UpdateAirButtons decides which one of
		/// each pair is shown and whether it can be pressed.
		/// </summary>
		public Button airButtonFull;
		public Button airButtonFL;
		public Button airButtonFR;
		public Button airButtonRL;
		public Button airButtonRR;

		public Button airButtonFull_inactive;
		public Button airButtonFL_inactive;
		public Button airButtonFR_inactive;
		public Button airButtonRL_inactive;
		public Button airButtonRR_inactive;

		/// <summary>
		/// Amount that OnIncrement adds and OnDecrement subtracts. UpdateValue overwrites it with 1
		/// for Oil and 0.025 for Air, and the other types keep the inspector value.
		/// </summary>
		public float stepValue;

		public Image carLiftIcon;
		public Image carLiftIconRaised;
		public Image carLiftIconLowered;

		public Image BodyPaintIconColor;
		public Image StripePaintIconColor;

		public GameObject bodyPaintPanel;
		public GameObject stripePaintPanel;
		public GameObject stripesPanel;
		public GameObject rimPaintPanel;

		/// <summary>
		/// Working paint choices that UpdateValue applies to the car as a live preview. A
		/// stripeType of 0 adds no stripe charge, and a rimColor of -1 leaves the rims unpriced and
		/// sends UpdateRimColor to its default case.
		/// </summary>
		public Color bodyColor;
		public Color stripeColor;
		public int stripeType;
		public int rimColor;

		public string brand;

		/// <summary>
		/// Filled by GetTires from the four suspension mounts, and selectedTire points at one of
		/// its entries.
		/// </summary>
		private List<Tire> tires = new List<Tire>();
		/// <summary>
		/// Parts switched into Paintshop mode by InitPaintPanel. ClosePaintPanel walks these lists
		/// to switch them back, so they must hold exactly what was switched.
		/// </summary>
		private List<Rim> rims = new List<Rim>();
		private List<AirIntake> intakes = new List<AirIntake>();
		private List<RaceLight> racelights = new List<RaceLight>();

		/// <summary>
		/// Fixed prices: washPrice is charged as is, while paintPrice and stripePrice feed the
		/// paint formula in UpdateValue.
		/// </summary>
		private float washPrice = 4.99f;
		private float paintPrice = 150.0f;
		private float stripePrice = 100.0f;

		private Color inactiveColor;
		private Color activeColor;

		//oil
		private Oil oil;
		private Motor motor;

		//water
		private Water water;

		//fuel
		private Fuel fuel;

		//air
		private bool tireFL;
		private bool tireFR;
		private bool tireRL;
		private bool tireRR;
		/// <summary>
		/// Mean DefaultPressure of the tires found by the last GetTires call, or 0 when no tire was
		/// found.
		/// </summary>
		private float averagePressure;

		//paint
		private Body body;
		private Cover cover;
		private Wing wing;
		private Bed bed;

		//battery
		private Battery battery;

		//spark
		private Ignition ignition;
		/// <summary>
		/// Working ignition timing. It starts at 1, InitIgnitionPanel loads it from the car, and
		/// ModifyValue steps it and writes it to the ignition.
		/// </summary>
		private float timingValue = 1.0f;
        /// <summary>
        /// Container found in Awake. Its ActivePanel field tracks which icon's panel is open.
        /// </summary>
        private ServiceIcons serviceIcons;

        private bool nopanelMode;

        private bool mouseInside;

        /// <summary>
        /// Per-liter price of the installed oil type. SetOilType sets it on every Oil refresh.
        /// </summary>
        private float oilLiterPrice;

        /// <summary>
        /// Set by UpdateValue's Paint case, quoted in the close popup and charged by PayForPaint.
        /// </summary>
        private float paintFullPrice;

        /// <summary>
        /// The localized popup body doubles as the event name that ProcessUIEvent matches, and the
        /// two answer strings are compared with the event data. OnClick rebuilds all three before
        /// showing the popup.
        /// </summary>
        private string paintPopup_text;

        private string paintPopup_answer_negative;

        private string paintPopup_answer_positive;

        /// <summary>
        /// Hull components and their repair quote from the last UpdateValue. ModifyValue charges
        /// exactly this quote, and a quote of 0 means there is nothing to charge.
        /// </summary>
        private List<VComp> hullList = new List<VComp>();

        private float hullRepairPrice;

        private TireMode tireMode;

        /// <summary>
        /// The single tire that ModifyTireValue adjusts when tireMode is not Full. It is null when
        /// no tire sits at the chosen position.
        /// </summary>
        private Tire selectedTire;

		/// <summary>
		/// An icon without a panel returns early, which leaves serviceIcons null; later code
		/// null-checks it. Otherwise the panel starts hidden, and the ServiceIcons component is
		/// taken from the grandparent transform, so the icon must sit exactly two levels below it.
		/// </summary>
		private void Awake()
        {
            if(panel == null)
            {
                return;
            }
            tires.Clear();
            panel.SetActive(false);
            serviceIcons = transform.parent.parent.gameObject.GetComponent<ServiceIcons>();
		}
        /// <summary>
        /// The handler is attached only while the component is enabled, and OnDisable removes it,
        /// so a disabled icon gets no popup or oil events.
        /// </summary>
        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
        }
        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        /// <summary>
        /// Opens or closes the panel. Closing a Paint panel shows a pay-or-lose popup instead of
        /// closing, and the answer returns through ProcessUIEvent. Closing a Fuel panel saves the
        /// car and profile, since fuel moves between car and parking house while the panel is open.
        /// </summary>
        public void OnClick()
        {
			if (panel.activeSelf)
            {
                FocusManager.Instance.RemoveHints();
                if (serviceType == ServiceType.Paint)
                {
                    // The popup text embeds the current paint price, so it is rebuilt on every
                    // close attempt. ProcessUIEvent matches this exact string to recognise the
                    // reply.
                    paintPopup_text = "garage.losepaint.text".i18n(I18n.Number(paintFullPrice, true));
                    paintPopup_answer_negative = "garage.losepaint.lose".i18n();
                    paintPopup_answer_positive = "garage.losepaint.pay".i18n();
                    GM.Instance.ShowPopupLocalized("garage.losepaint.title".i18n(), paintPopup_text, paintPopup_answer_negative, paintPopup_answer_positive);
                    return;
                } else
                {
                    if (serviceType == ServiceType.Fuel)
                    {
                        // Same car choice as UpdateValue: the player car in garage mode, otherwise
                        // the car selected in the parking manager.
                        CarLogic activeCar = GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE ? GM.Instance.Player.car : ParkingManager.Instance.selectedCar;
                        if (activeCar != null)
                        {
                            VFactory.Instance.Save(activeCar);
                            Profile.Instance.Save();
                        }
                    }
                    panel.SetActive(false);
                    AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                    if(serviceIcons != null)
                    {
                        serviceIcons.ActivePanel = null;
                    }
                }
            } else
            {
                // && binds tighter than ||. The panel opens either in garage mode with a player
                // car, or in any mode while a parking car is selected.
                if (GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE && GM.Instance.Player.car != null
                    || ParkingManager.Instance.selectedCar != null)
                {
                    // Paint and Spark load their working state before UpdateValue runs, so the
                    // first refresh shows the car's current colours and timing rather than stale
                    // values.
                    if (serviceType == ServiceType.Paint)
                    {
                        InitPaintPanel();
                    }
                    if (serviceType == ServiceType.Spark)
                    {
                        InitIgnitionPanel();
                    }
                    FocusManager.Instance.ShowHints(Hint.Origin.BottomLeft, Hint.Orientation.Vertical, HintID.SubmitCancel, new Vector2(0f, 90f));
                    panel.SetActive(true);
                    UpdateValue();
                    AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                    if (serviceIcons != null)
                    {
                        serviceIcons.ActivePanel = this;
                    }
                }
            }

		}

		public void OnIncrement()
        {
            ModifyValue(stepValue);
		}

		public void OnDecrement()
        {
            ModifyValue(-stepValue);
        }

		/// <summary>
		/// The change button. For Oil it passes motor.maxOilAmount, which ModifyValue treats as a
		/// full change rather than a step. For Water it passes the missing amount, or plays a fail
		/// sound when the car has no radiator. Other types do nothing.
		/// </summary>
		public void OnChange()
		{
			if (serviceType == ServiceType.Oil)
			{
                motor = GM.Instance.Player.car.Get("Motor", "Root") as Motor;
				if (motor != null)
				{
                    ModifyValue(motor.maxOilAmount);
				}
			}
            else
            if (serviceType == ServiceType.Water)
            {
                if(GM.Instance.Player.car.radiator == null)
                {
                    AudioManager.Instance.PlaySound("sfx.ui.fail");
                    return;
                }
                water = GM.Instance.Player.car.Get("Water", "Root") as Water;
                if (water != null)
                {
                    if(water.Amount < water.maxAmount)
                    {
                        ModifyValue(water.maxAmount - water.Amount);
                    }
                }
            }
		}

		/// <summary>
		/// Collects the player car's paintable parts, switches each to Paintshop mode for the
		/// preview, and copies the body's colour and stripe into the working fields. The cached
		/// parts are cleared first, so parts of a previously opened car are not carried over.
		/// Cover, wing, bed, intakes and race lights are only looked up when a body exists, but
		/// rims are collected either way.
		/// </summary>
		private void InitPaintPanel()
        {
            if (GM.Instance.Player.car != null)
            {
                CarLogic activeCar = GM.Instance.Player.car;
                body = activeCar.Get("Body", "ChassisMount") as Body;
                cover = null;
                wing = null;
                bed = null;
                intakes.Clear();
                racelights.Clear();
                if (body != null)
                {
                    bodyColor = body.PaintColor;
                    stripeType = body.Stripetype;
                    stripeColor = body.Stripecolor;
                    // -1 means no rim colour is chosen yet, so opening the panel neither prices
                    // nor repaints the rims.
                    rimColor = -1;
                    body.PaintMode = PaintModes.Paintshop;
					// Lower-cased with the invariant culture, so the result does not depend on the
					// player's locale.
					brand = body.Brand.ToString().ToLower(CultureInfo.InvariantCulture);

                    cover = activeCar.Get("Cover", "Root") as Cover;

                    if (cover != null)
                    {
                        cover.PaintMode = PaintModes.Paintshop;
                    }

                    wing = activeCar.Get("Wing", "ChassisMount") as Wing;
                    if(wing != null)
                    {
                        wing.PaintMode = PaintModes.Paintshop;
                    }
                    bed = activeCar.Get("Bed", "Root") as Bed;
                    if (bed != null)
                    {
                        bed.PaintMode = PaintModes.Paintshop;
                    }

                    // Two possible intake mounts and three race-light mounts. Each part that is
                    // found is both listed and put into preview mode, so ClosePaintPanel can undo
                    // it.
                    AirIntake intake;
                    intake = activeCar.Get("AirIntake", "AirIntakeRoofMount") as AirIntake;
                    if (intake != null)
                    {
                        intakes.Add(intake);
                        intake.PaintMode = PaintModes.Paintshop;
                    }
                    intake = activeCar.Get("AirIntake", "AirIntakeHoodMount") as AirIntake;
                    if (intake != null)
                    {
                        intakes.Add(intake);
                        intake.PaintMode = PaintModes.Paintshop;
                    }
                    RaceLight light;

                    light = activeCar.Get("RaceLight", "RaceLightMountF") as RaceLight;
                    if (light != null)
                    {
                        racelights.Add(light);
                        light.PaintMode = PaintModes.Paintshop;
                    }
                    light = activeCar.Get("RaceLight", "RaceLightHoodMount") as RaceLight;
                    if (light != null)
                    {
                        racelights.Add(light);
                        light.PaintMode = PaintModes.Paintshop;
                    }
                    light = activeCar.Get("RaceLight", "RaceLightRoofMount") as RaceLight;
                    if (light != null)
                    {
                        racelights.Add(light);
                        light.PaintMode = PaintModes.Paintshop;
                    }
                }

                rims.Clear();

                string[] hub = { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };

                for (int i = 0; i < hub.Length; i++)
                {
                    Rim rim;
                    rim = activeCar.Get("Rim", hub[i]) as Rim;
                    if (rim != null)
                    {
                        rims.Add(rim);
                        // The rim's paint state is saved before its dirt and rust are cleared for
                        // the preview. ClosePaintPanel and UpdateRimColor's default case call
                        // ApplyPaintState as the counterpart.
                        rim.SavePaintState();
                        rim.Dirt = 0f;
                        rim.Rust = 0f;
                        rim.PaintMode = PaintModes.Paintshop;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the car's ignition timing into timingValue. Without an ignition the previous
        /// timingValue stays, and the Spark slider is not updated because UpdateValue finds no
        /// ignition.
        /// </summary>
        private void InitIgnitionPanel()
        {
            if (GM.Instance.Player.car != null)
            {
                ignition = GM.Instance.Player.car.Get("Ignition", "Root") as Ignition;
                if (ignition != null)
                {
                    timingValue = ignition.Timing;
                }
            }
        }

        /// <summary>
        /// Only starts a dialog whose key is built by appending type. The oil itself is changed in
        /// ProcessUIEvent when a change_oiltype_ event arrives.
        /// </summary>
        public void OnChangeOilType(string type)
        {
            GM.Instance.Dialog("Charlie", "charlie_change_oiltype_" + type, true);
        }

        /// <summary>
        /// Swaps the installed oil for a new part of the given type. Payment has already been taken
        /// by ProcessUIEvent. It relies on motor having been cached by UpdateValue. The car is
        /// re-initialised after removing the old part and again after attaching the new one, then
        /// the profile is saved and the widgets refreshed. A type outside the three cases leaves
        /// partName empty.
        /// </summary>
        private void AddNewOil(Oil.OilType type)
        {
            string partName = "";
            switch (type)
            {
                case Oil.OilType.Normal:
                    partName = "Oil";
                    break;
                case Oil.OilType.Sport:
                    partName = "OilSport";
                    break;
                case Oil.OilType.Racing:
                    partName = "OilRace";
                    break;
            }
            if (oil != null)
            {
                oil.Detach(null, false);
                VFactory.Instance.DestroyPart(oil, false);
                GM.Instance.Player.car.Init();
                oil = null;
            }

            oil = VFactory.Instance.CreatePart("Oil", partName, "NicoOil") as Oil;

            if (oil != null)
            {
                // The new oil is filled to the motor's capacity before it is attached to the
                // motor's OilMount.
                oil.Amount = motor.maxOilAmount;
                oil.Attach(motor.serial, "OilMount");
                GM.Instance.Player.car.Init();
                Profile.Instance.Save();
                UpdateValue();
            }
        }

        /// <summary>
        /// Runs on every Oil refresh, so the button highlight and oilLiterPrice always follow the
        /// installed oil type. Focus is searched again and hints re-shown after the buttons have
        /// been toggled.
        /// </summary>
        private void SetOilType(Oil.OilType type)
        {
            switch (type)
            {
                case Oil.OilType.Normal:
                    SetOilButton(type);
                    oilLiterPrice = Profile.normalOilPrice;
                    break;
                case Oil.OilType.Sport:
                    SetOilButton(type);
                    oilLiterPrice = Profile.sportOilPrice;
                    break;
                case Oil.OilType.Racing:
                    SetOilButton(type);
                    oilLiterPrice = Profile.racingOilPrice;
                    break;
            }
            FocusManager.Instance.FindFocus(null);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomLeft, Hint.Orientation.Vertical, HintID.SubmitCancel, new Vector2(0f, 90f));
        }

        private void SetOilButton(Oil.OilType type)
        {
            normalOilButton.SetActive(type == Oil.OilType.Normal);
            normalOilButton_inactive.SetActive(type != Oil.OilType.Normal);
            sportOilButton.SetActive(type == Oil.OilType.Sport);
            sportOilButton_inactive.SetActive(type != Oil.OilType.Sport);
            racingOilButton.SetActive(type == Oil.OilType.Racing);
            racingOilButton_inactive.SetActive(type != Oil.OilType.Racing);
        }

        /// <summary>
        /// Leaves the paint preview without paying, either from the popup's lose answer or after
        /// PayForPaint. Every cached part goes back to Normal mode, and rims get ApplyPaintState
        /// first. The sub-panels are hidden when assigned, and ActivePanel is cleared only if it
        /// still points at this icon, so another icon's open panel is left alone.
        /// </summary>
        public void ClosePaintPanel()
        {
            if (body != null)
            {
                body.PaintMode = PaintModes.Normal;
            }
            if (cover != null)
            {
                cover.PaintMode = PaintModes.Normal;
            }
            if (wing != null)
            {
                wing.PaintMode = PaintModes.Normal;
            }
            if (bed != null)
            {
                bed.PaintMode = PaintModes.Normal;
            }
            foreach (AirIntake intake in intakes)
            {
                intake.PaintMode = PaintModes.Normal;
            }
            foreach (RaceLight light in racelights)
            {
                light.PaintMode = PaintModes.Normal;
            }
            foreach (Rim rim in rims)
            {
                rim.ApplyPaintState();
                rim.PaintMode = PaintModes.Normal;
            }
            if (bodyPaintPanel != null)
            {
                bodyPaintPanel.SetActive(false);
            }
            if (stripePaintPanel != null)
            {
                stripePaintPanel.SetActive(false);
            }
            if (stripesPanel != null)
            {
                stripesPanel.SetActive(false);
            }
            if (rimPaintPanel != null)
            {
                rimPaintPanel.SetActive(false);
            }
            panel.SetActive(false);
            if (serviceIcons != null)
            {
                if(serviceIcons.ActivePanel == this)
                {
                    serviceIcons.ActivePanel = null;
                }
            }
            FocusManager.Instance.RemoveHints();
        }

        /// <summary>
        /// Rebuilds the tire list and the per-position flags from the player car, sums
        /// DefaultPressure, and resets tireMode to Full when the chosen position has no tire. Then
        /// it averages the pressure and refreshes the buttons. With no player car it returns after
        /// the reset, leaving the list empty, the flags false and the average 0.
        /// </summary>
        private void GetTires()
        {
            string[] hub = { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
            tires.Clear();
            averagePressure = 0.0f;

            tireFL = false;
            tireFR = false;
            tireRL = false;
            tireRR = false;

            CarLogic car = GM.Instance.Player.car;
            if (car == null)
            {
                return;
            }
            for (int i = 0; i < hub.Length; i++)
            {
                Tire tire;
                tire = car.Get("Tire", hub[i]) as Tire;
                if (tire != null)
                {
                    tires.Add(tire);
                    averagePressure += tire.DefaultPressure;
                    // Position flags come from the tire's hub rather than from the mount name. A
                    // tire whose hub is null still counts toward the average but marks no
                    // position.
                    Hub tireHub = tire.GetHub();
                    if (tireHub != null)
                    {
                        if (tireHub.IsFront)
                        {
                            if (tireHub.IsLeft)
                            {
                                tireFL = true;
                            }
                            else
                            {
                                tireFR = true;
                            }
                        }
                        else
                        {
                            if (tireHub.IsLeft)
                            {
                                tireRL = true;
                            }
                            else
                            {
                                tireRR = true;
                            }
                        }
                    }
                }
            }
            if(tireMode == TireMode.FL)
            {
                if (!tireFL)
                {
                    tireMode = TireMode.Full;
                }
            }
            if (tireMode == TireMode.FR)
            {
                if (!tireFR)
                {
                    tireMode = TireMode.Full;
                }
            }
            if (tireMode == TireMode.RL)
            {
                if (!tireRL)
                {
                    tireMode = TireMode.Full;
                }
            }
            if (tireMode == TireMode.RR)
            {
                if (!tireRR)
                {
                    tireMode = TireMode.Full;
                }
            }

            // Example: pressures 0.4, 0.6 and 0.5 sum to 1.5, divided by 3 gives 0.5. The count
            // check avoids dividing by zero when no tire was found.
            averagePressure = tires.Count > 0 ? (averagePressure / tires.Count) : 0.0f;

            UpdateAirButtons();
        }

        /// <summary>
        /// Selects the tire mode named by the button and moves focus to that button. An unknown
        /// string leaves the mode unchanged. The matching tire is searched in the list from the
        /// last GetTires call, so it stays null if no tire sits at that position.
        /// </summary>
        public void OnChangeTireMode(string newMode)
        {
            switch (newMode)
            {
                case "Full":
                    tireMode = TireMode.Full;
                    FocusManager.Instance.SetFocus(airButtonFull.gameObject);
                    break;
                case "FL":
                    tireMode = TireMode.FL;
                    FocusManager.Instance.SetFocus(airButtonFL.gameObject);
                    break;
                case "FR":
                    tireMode = TireMode.FR;
                    FocusManager.Instance.SetFocus(airButtonFR.gameObject);
                    break;
                case "RL":
                    tireMode = TireMode.RL;
                    FocusManager.Instance.SetFocus(airButtonRL.gameObject);
                    break;
                case "RR":
                    tireMode = TireMode.RR;
                    FocusManager.Instance.SetFocus(airButtonRR.gameObject);
                    break;
            }
            selectedTire = null;
            if (tireMode != TireMode.Full)
            {
                foreach (Tire tire in tires)
                {
                    Hub hub = tire.GetHub();
                    if (hub != null)
                    {
                        if (hub.IsFront && hub.IsLeft && tireMode == TireMode.FL)
                        {
                            selectedTire = tire;
                        } else if(hub.IsFront && !hub.IsLeft && tireMode == TireMode.FR)
                        {
                            selectedTire = tire;
                        }
                        else if (!hub.IsFront && hub.IsLeft && tireMode == TireMode.RL)
                        {
                            selectedTire = tire;
                        }
                        else if (!hub.IsFront && !hub.IsLeft && tireMode == TireMode.RR)
                        {
                            selectedTire = tire;
                        }
                        if(selectedTire != null)
                        {
                            break;
                        }
                    }
                }
            }
            UpdateValue();
            UpdateAirButtons();
        }

        /// <summary>
        /// The Full button pair only depends on the mode. Each wheel pair also depends on whether a
        /// tire was found there.
        /// </summary>
        private void UpdateAirButtons()
        {
            airButtonFull.gameObject.SetActive(tireMode == TireMode.Full);
            airButtonFull_inactive.gameObject.SetActive(tireMode != TireMode.Full);
            UpdateAirButton(airButtonFL, airButtonFL_inactive, tireFL, tireMode == TireMode.FL);
            UpdateAirButton(airButtonFR, airButtonFR_inactive, tireFR, tireMode == TireMode.FR);
            UpdateAirButton(airButtonRL, airButtonRL_inactive, tireRL, tireMode == TireMode.RL);
            UpdateAirButton(airButtonRR, airButtonRR_inactive, tireRR, tireMode == TireMode.RR);
        }

        /// <summary>
        /// With a tire present, the active button is shown when selected and the inactive one
        /// otherwise. Without a tire, the active button is shown but not interactable, so the
        /// position appears but cannot be chosen.
        /// </summary>
        private void UpdateAirButton(Button active, Button inactive, bool available, bool selected)
        {
            if(available)
            {
                active.gameObject.SetActive(selected);
                active.interactable = true;
                inactive.gameObject.SetActive(!selected);
            } else
            {
                active.gameObject.SetActive(true);
                inactive.gameObject.SetActive(false);
                active.interactable = false;
            }
        }

        /// <summary>
        /// Refreshes the panel from the active car and recomputes prices. It also caches the parts
        /// that ModifyValue and the pay methods act on. A missing car hides the panel, and a car
        /// without Stats leaves everything untouched. For Paint it also writes the working colours
        /// onto the car, so every refresh updates the preview.
        /// </summary>
        public void UpdateValue()
		{
            CarLogic activeCar = GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE
                ? GM.Instance.Player.car
                : ParkingManager.Instance.selectedCar;

            if (activeCar == null)
            {
                if (panel != null)
                {
                    panel.SetActive(false);
                }
                return;
            }

            Stats carStats = activeCar.Get("Stats", "Root") as Stats;

            if(carStats == null)
            {
                return;
            }

            string activeParkingHouse = ParkingManager.Instance.activeParkingHouse;

            switch (serviceType)
			{
				case ServiceType.Fuel:
                    // Fuel example: a house holding 30 with a limit of 100 shows 0.3 on canSlider,
                    // and a 20-litre tank with 5 in it shows 0.25 on slider.
                    canSlider.value = ParkingManager.Instance.GetFuel(activeParkingHouse) / ParkingManager.Instance.GetFuelLimit(activeParkingHouse);
					fuel = activeCar.Get("Fuel", "Root") as Fuel;
					if (fuel != null)
                    {
                        slider.value = fuel.Amount / fuel.maxAmount;
					}
					break;
				case ServiceType.Oil:
                    motor = activeCar.Get("Motor", "Root") as Motor;
                    oil = activeCar.Get("Oil", "Root") as Oil;

                    if (motor != null && oil != null)
					{
                        stepValue = 1f;
                        slider.maxValue = motor.maxOilAmount;
                        SetOilType (oil.type);

                        //price text
                        if (priceText != null)
                        {
							// Quotes the next one-litre step. If more than one litre is missing
							// the full liter price is shown, otherwise only the fraction that
							// fits. Example: MaxAmount 5 and Amount 4.5 leaves 0.5 missing, so
							// half of oilLiterPrice is quoted.
							float price = oil.MaxAmount - oil.Amount > 1f ? oilLiterPrice : oilLiterPrice * (oil.MaxAmount - oil.Amount);

                            priceText.text = string.Format("garage.serviceicon.oilprice".i18n(), price);
                        }

                        if (changePriceText != null)
                        {
							// A full change is priced as the per-liter price times the motor's
							// capacity, whatever the current amount.
							changePriceText.text = string.Format("garage.serviceicon.oilchangeprice".i18n(), oilLiterPrice * motor.maxOilAmount);
                        }

                        if (changeNormalOilPriceText != null && changeNormalOilPriceText_inactive != null &&
                            changeSportOilPriceText != null && changeSportOilPriceText_inactive != null &&
                            changeRacingOilPriceText != null && changeRacingOilPriceText_inactive != null)
                        {
                            string normalOilStr = string.Format("garage.serviceicon.oilchangeprice".i18n(), Profile.normalOilPrice * motor.maxOilAmount);
                            string sportOilStr = string.Format("garage.serviceicon.oilchangeprice".i18n(), Profile.sportOilPrice * motor.maxOilAmount);
                            string racingOilStr = string.Format("garage.serviceicon.oilchangeprice".i18n(), Profile.racingOilPrice * motor.maxOilAmount);

                            changeNormalOilPriceText.text = normalOilStr;
                            changeNormalOilPriceText_inactive.text = normalOilStr;

                            changeSportOilPriceText.text = sportOilStr;
                            changeSportOilPriceText_inactive.text = sportOilStr;

                            changeRacingOilPriceText.text = racingOilStr;
                            changeRacingOilPriceText_inactive.text = racingOilStr;
                        }

                        //oil volume value
                        slider.value = oil.Amount;

                        //oil color
						Color color = oilGradient.Evaluate(oil.Modifier);
						float alpha = oilAlpha.Evaluate(oil.Modifier);
                        oilColor.color = new Color(color.r, color.g, color.b, alpha);
					}
					break;
				case ServiceType.Water:
                    water = activeCar.Get("Water", "Root") as Water;
					if (water != null)
					{
						slider.maxValue = water.maxAmount;
						// Water is priced per unit of capacity. Example: price 10 and maxAmount 5
						// give 2 per unit, so with Amount 3 the quote is 2 × 2 = 4.
						float price = water.price / water.maxAmount;
                        priceText.text = string.Format("garage.serviceicon.waterprice".i18n(), price * (water.maxAmount - water.Amount));
						slider.value = water.Amount;
					}
					break;
				case ServiceType.Wash:
					priceText.text = string.Format("garage.serviceicon.washprice".i18n(), washPrice);
					break;
				case ServiceType.Paint:
                    // Nothing is priced or previewed until InitPaintPanel has cached a body, and
                    // then paintFullPrice stays 0.
                    paintFullPrice = 0;
                    if (body == null)
                    {
                        break;
                    }

                    float modifier = 1f;
                    modifier = carStats.PriceFactor;
                    
					// The brand coefficient is 1 up to a PriceFactor of 1, and above that 20 times
					// the excess. Example: a PriceFactor of 1.2 gives (1.2 − 1) × 20 = 4.
					float brandCoeff = modifier <= 1 ? 1.0f : (modifier - 1) * 20;
                    // The base charge doubles paintPrice per full unit of body rust. Example: Rust
                    // 0.5 gives 150 + 0.5 × 150 × 2 = 300.
                    paintFullPrice += paintPrice + body.Rust * paintPrice * 2;
                    body.Stripecolor = stripeColor;
                    body.Stripetype = stripeType;
                    body.PaintColor = bodyColor;
                    body.UpdateProceduralTextures();
                    // Each extra body-coloured part is painted in the preview and multiplies the
                    // running price. Cover ×1.25, wing ×1.1, bed ×1.3, and each intake or race
                    // light ×1.05.
                    if(cover != null)
                    {
                        cover.SetColor(bodyColor);
                        paintFullPrice *= 1.25f;
                    }
                    if(wing != null)
                    {
                        wing.SetColor(bodyColor);
                        paintFullPrice *= 1.1f;
                    }
                    if(bed != null)
                    {
                        bed.SetColor(bodyColor);
                        paintFullPrice *= 1.3f;
                    }
                    foreach(AirIntake intake in intakes)
                    {
                        intake.SetColor(bodyColor);
                        paintFullPrice *= 1.05f;
                    }
                    foreach (RaceLight light in racelights)
                    {
                        light.SetColor(bodyColor);
                        paintFullPrice *= 1.05f;
                    }
                    // The stripe charge is added after the part multipliers, so they do not scale
                    // it, but the brand coefficient at the end does.
                    if (stripeType != 0)
                    {
                        paintFullPrice += stripePrice;
                    }
                    // Each rim costs 50, raised by up to half for saved rust, and is only charged
                    // once a rim colour is chosen. Example: SavedRust 0.4 gives Lerp(1, 1.5, 0.4)
                    // = 1.2, so 60, and an alloy rim gives 60 × 1.5 = 90.
                    foreach (Rim rim in rims)
                    {
                        float rimPrice = 50f;
                        if(rim.SavedRust > 0f)
                        {
                            rimPrice *= Mathf.Lerp(1f, 1.5f, rim.SavedRust);
                        }

                        if (rimColor != -1)
                        {
                            switch(rim.rimMaterial)
                            {
                                case Rim.RimMaterial.steel:
                                    rimPrice *= 1f;
                                    break;
                                case Rim.RimMaterial.alloy:
                                    rimPrice *= 1.5f;
                                    break;
                                case Rim.RimMaterial.magnesium:
                                    rimPrice *= 2f;
                                    break;
                            }
                            paintFullPrice += rimPrice;
                        }
                        UpdateRimColor(rim);
                    }
                    // Worked total: body 300, × 1.25 for a cover is 375, plus 100 for a stripe is
                    // 475, and with a brand coefficient of 4 the quote is 1900.
                    paintFullPrice *= brandCoeff;
					priceText.text = string.Format("garage.serviceicon.paintfullprice".i18n(), paintFullPrice);
                    BodyPaintIconColor.color = bodyColor;
                    StripePaintIconColor.color = stripeColor;
					break;
				case ServiceType.Air:
					// Air uses a fixed step of 0.025 and re-reads the tires on each refresh. The
					// slider shows the average in Full mode and the selected tire's pressure
					// otherwise. If the selected position is empty, GetTires has already switched
					// back to Full.
					stepValue = 0.025f;
                    GetTires();
                    if(tireMode == TireMode.Full && tires.Count > 0)
                    {
                        slider.value = averagePressure;
                    } else if(selectedTire != null)
                    {
                        slider.value = selectedTire.DefaultPressure;
                    }
					break;
				case ServiceType.Battery:
					battery = activeCar.Get("Battery", "Root") as Battery;
					if (battery != null)
					{
						slider.value = battery.ChargeLevel;
					}
					break;
				case ServiceType.Body:
                    // Hull repair is quoted as 40% of the total hull price times the mean damage.
                    // Example: hulls priced 1000 and 500 with modifiers 0.8 and 1.0 give a mean
                    // damage of (0.2 + 0) / 2 = 0.1. That yields 1500 × 0.1 × 0.4 = 60.
                    hullList = activeCar.GetComponentsByType("Hull");
                    hullRepairPrice = 0f;
                    if(hullList.Count > 0)
                    {
                        float percentsDamaged = 0;
                        float totalHullPrice = 0f;

                        foreach (VComp comp in hullList)
                        {
                            float modif = comp.Modifier;
                            // A hull with a full modifier but visible damage is counted as 0.99,
                            // so it still adds to the quote and stays repairable.
                            if(modif == 1.0f && comp.HasVisualDamage())
                            {
                                modif = 0.99f;
                            }
                            percentsDamaged += 1.0f - modif;
                            totalHullPrice += comp.price;
                        }

                        percentsDamaged /= hullList.Count;
                        float bodyRepairPrice = totalHullPrice * percentsDamaged * 0.4f;

                        // Restoration adds up to 1.5 times the hull total for a low PriceFactor,
                        // plus the hull total scaled by mileage up to 500000. Example: a
                        // PriceFactor of 0.5 on a 1500 total adds 1125, and 300000 mileage adds
                        // 1500 × 0.6 = 900. Past 1500 the dialog is started, and that happens on
                        // every refresh while this holds.
                        if(IsRestorationRequired(carStats))
                        {
                            bodyRepairPrice += Mathf.Lerp(totalHullPrice * 1.5f, 0f, carStats.PriceFactor);
                            bodyRepairPrice += totalHullPrice * Mathf.Clamp01(carStats.Mileage / 500000f);
                            if (bodyRepairPrice > 1500f)
                            {
                                GM.Instance.Dialog("Charlie", "restoration_required", true);
                            }
                        }

                        hullRepairPrice = bodyRepairPrice;
                        priceText.text = string.Format("garage.serviceicon.hullrepairprice".i18n(), hullRepairPrice);
                        // Quotes below 1 are dropped to 0 and shown as --, so the hullRepairPrice
                        // > 0 check in ModifyValue refuses them.
                        if (hullRepairPrice < 1.0f)
                        {
                            hullRepairPrice = 0;
                            priceText.text = "--";
                        }
                    } else
                    {
                        priceText.text = "--";
                    }
					break;
				case ServiceType.Spark:
					ignition = activeCar.Get("Ignition", "Root") as Ignition;
					if (ignition != null)
					{
						// The slider shows the working timingValue rather than ignition.Timing, so
						// unsaved steps from ModifyValue stay visible.
						slider.value = timingValue;
					}
					break;
			}
		}

        /// <summary>
        /// Passes Rim.SetColor a colour and two further values taken from the entry for rimColor 0
        /// to 11. Any other index, including the -1 set when the panel opens, falls to the default
        /// case instead.
        /// </summary>
        private void UpdateRimColor(Rim rim)
        {
            switch (rimColor)
            {
                case 0:
                    rim.SetColor(new Color(1f, 1f, 1f), 0.15f, 0.5f);
                    break;
                case 1:
                    rim.SetColor(new Color(1f, 1f, 1f), 1f, 0.2f);
                    break;
                case 2:
                    rim.SetColor(new Color(1f, 1f, 1f), 0.95f, 0.06f);
                    break;
                case 3:
                    rim.SetColor(new Color(0.16862746f, 0.16470589f, 0.16470589f), 0.8f, 0.55f);
                    break;
                case 4:
                    rim.SetColor(new Color(0.05882353f, 0.05882353f, 0.05882353f), 1f, 0.55f);
                    break;
                case 5:
                    rim.SetColor(new Color(0.84705883f, 0.7529412f, 0.22352941f), 1f, 0.22f);
                    break;
                case 6:
                    rim.SetColor(new Color(0.46666667f, 0.36862746f, 0.22352941f), 1f, 0.2f);
                    break;
                case 7:
                    rim.SetColor(new Color(0.32941177f, 0.27058825f, 0.2f), 0.86f, 0.25f);
                    break;
                case 8:
                    rim.SetColor(new Color(0.6117647f, 0f, 0f), 1f, 0.4f);
                    break;
                case 9:
                    rim.SetColor(new Color(0.15686275f, 0.98f, 0.15686275f), 0.25f, 0.8f);
                    break;
                case 10:
                    rim.SetColor(new Color(0.14509805f, 0.14509805f, 1f), 1f, 0.2f);
                    break;
                case 11:
                    rim.SetColor(new Color(0.80784315f, 0.08627451f, 0.7764706f), 1f, 0.3f);
                    break;
                default:
                    rim.ApplyPaintState();
                    rim.Dirt = 0f;
                    rim.Rust = 0f;
                    break;
            }
        }

		/// <summary>
		/// Applies one step or change of the active service. Changes are charged to a local copy of
		/// the balance, which is written back at the end even when unchanged. UpdateValue then
		/// refreshes the widgets, so parts cached by the last refresh must be current. Fuel, Air,
		/// Battery and Spark cost nothing here.
		/// </summary>
		private void ModifyValue(float value)
		{
            double playerBalance = GM.Instance.Player.Balance;
            double localPrice = 0d;
            switch (serviceType)
			{
				case ServiceType.Fuel:
                    if(fuel != null)
                    {
                        string activeParkingHouse = ParkingManager.Instance.activeParkingHouse;

                        // Taking fuel is limited first by the house stock and then by the tank
                        // room. Example: a step of 5 with 3 in the house and 48 of 50 in the tank
                        // gives min(5, 3) = 3, then min(3, 2) = 2.
                        if (value > 0f)
                        {
                            //take
                            if (fuel.Amount < fuel.maxAmount && ParkingManager.Instance.GetFuel(activeParkingHouse) > 0)
                            {
                                float amount = ParkingManager.Instance.GetFuel(activeParkingHouse) >= value ? value : ParkingManager.Instance.GetFuel(activeParkingHouse);
                                amount = fuel.maxAmount - fuel.Amount < amount ? fuel.maxAmount - fuel.Amount : amount;
                                fuel.Amount += amount;
                                fuel.Amount = Mathf.Min(fuel.Amount, fuel.maxAmount);

                                ParkingManager.Instance.RemoveFuel(activeParkingHouse, amount);
                                AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                                GM.Instance.Event(GameEventType.CAR, "fuel_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", fuel.Amount));
                                fuel.Car.SetWeight(true);
                                GM.Instance.Event(GameEventType.UI, "update_weight");
                            } else
                            {
                                AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                            }
                        } else
                        {
                            if(fuel.Amount > 0 && ParkingManager.Instance.GetFuel(activeParkingHouse) < ParkingManager.Instance.GetFuelLimit(activeParkingHouse))
                            {
                                // Returning fuel works with negative amounts. It is limited by the
                                // house's free room and then by the fuel in the tank. Example: a
                                // step of −5 with room for 3 gives −3, and a tank holding 2 cuts
                                // it to −2. That negative amount goes to RemoveFuel.
                                float amount = ParkingManager.Instance.GetFuelLimit(activeParkingHouse) - ParkingManager.Instance.GetFuel(activeParkingHouse) >= -value ?
                                    value : -(ParkingManager.Instance.GetFuelLimit(activeParkingHouse) - ParkingManager.Instance.GetFuel(activeParkingHouse));
                                amount = fuel.Amount < -amount ? -fuel.Amount : amount;
                                fuel.Amount += amount;

                                ParkingManager.Instance.RemoveFuel(activeParkingHouse, amount);
                                fuel.Amount = Mathf.Max(fuel.Amount, 0);
                                AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                                GM.Instance.Event(GameEventType.CAR, "fuel_remove_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", fuel.Amount));
                                fuel.Car.SetWeight(true);
                                GM.Instance.Event(GameEventType.UI, "update_weight");
                            } else
                            {
                                AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                            }
                        }
                    }
					break;
				case ServiceType.Oil:
					if (motor != null && oil != null)
					{
						// A value equal to the motor capacity means a full change, from OnChange.
						// It fills to MaxAmount and resets Modifier to 1 for the price of a full
						// capacity. Nothing is charged when the oil is already full and at
						// Modifier 1.
						if (value == motor.maxOilAmount)
						{
                            //repair oil
                            if (oil.Modifier == 1.0f && oil.Amount == motor.maxOilAmount)
                            {
                                GM.Instance.Message("message.oil_is_good");
                            } else
                            {
                                if (oil.Amount < motor.maxOilAmount || oil.Modifier < 1f)
                                {
                                    localPrice = oilLiterPrice * value;
                                    // The balance must exceed the price strictly, so a balance
                                    // equal to the price is refused.
                                    if (playerBalance > localPrice)
                                    {
                                        playerBalance -= localPrice;
                                        oil.Amount = oil.MaxAmount;
                                        oil.Modifier = 1.0f;
                                        GM.Instance.Event(GameEventType.CAR, "full_oil_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", oil.Amount));
                                        oil.Car.SetWeight(true);
                                        GM.Instance.Event(GameEventType.UI, "update_weight");
                                    }
                                    else
                                    {
                                        UnsufficientGoods();
                                        AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                                    }
                                }
                            }
                        } else
						{
                            if(oil.Amount < oil.MaxAmount)
                            {

                                // A step is cut to what still fits. Example: 4.5 of 5 litres with
                                // a step of 1 becomes 0.5 litres charged at half the liter price.
                                if (oil.Amount + value > motor.maxOilAmount)
                                {
                                    value = Mathf.Abs(oil.Amount - motor.maxOilAmount);
                                }

                                localPrice = oilLiterPrice * value;

                                float oldoilvalue = oil.Amount;
                                oil.Amount += value;
                                // The step is kept only if the amount rose and the balance covers
                                // it, otherwise the old amount is restored. A negative step never
                                // rises, so decrementing never drains oil and only emits
                                // remove_oil_car.
                                if (oil.Amount - oldoilvalue > 0 && playerBalance > localPrice)
                                {
                                    playerBalance -= localPrice;
                                    AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                                    GM.Instance.Event(GameEventType.CAR, "add_oil_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", oil.Amount));
                                }
                                else
                                {
                                    oil.Amount = oldoilvalue;
                                    AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                                    GM.Instance.Event(GameEventType.CAR, "remove_oil_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", oil.Amount));
                                }
                                oil.Car.SetWeight(true);
                                GM.Instance.Event(GameEventType.UI, "update_weight");
                            }
						}
					}
					break;
				case ServiceType.Water:
					if (water != null)
					{
						// Charges for value units at the per-unit rate but always fills to
						// maxAmount. It also resets Modifier and sets the car temperature to 40.
						localPrice = water.price / water.maxAmount * value;
						if (playerBalance > localPrice)
						{
							playerBalance -= localPrice;
							water.Amount = water.maxAmount;
                            water.Modifier = 1f;
                            water.Car.SetTemperature(40f);
                            AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                            GM.Instance.Event(GameEventType.CAR, "add_water_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", water.Amount));
                            water.Car.SetWeight(true);
                            GM.Instance.Event(GameEventType.UI, "update_weight");
                        }
						else
						{
                            AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                            GM.Instance.Event(GameEventType.CAR, "remove_water_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", water.Amount));
						}
					}
					break;
				case ServiceType.Air:
                    ModifyTireValue(value);
                    localPrice = 0;
					break;
				case ServiceType.Battery:
					if (battery != null)
					{
						// Charging stops adding once the level reaches 0.999, and each step is
						// capped at 1.0.
						if (battery.ChargeLevel < 0.999f)
						{
                            battery.ChargeLevel += value;
                            battery.ChargeLevel = Mathf.Min(battery.ChargeLevel, 1.0f);
                            AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
							GM.Instance.Event(GameEventType.CAR, "charge_battery_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", battery.ChargeLevel));
                        }
                        else
                        {
                            AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                        }
					}
					break;
				case ServiceType.Spark:
                    if (ignition != null)
                    {
                        // The limits are checked before the step, so timing can pass them by up to
                        // one step. Example: a step of 0.1 from 0.35 lands at 0.25. Values landing
                        // strictly between 0.95 and 1.05 snap to exactly 1, which keeps float
                        // drift from missing the default.
                        if ((value < 0 && timingValue > 0.3f) || (value > 0 && timingValue < 1.7f))
                        {
                            timingValue += value;
                            if (timingValue > 0.95f && timingValue < 1.05f)
                            {
                                timingValue = 1f;
                            }
                            ignition.Timing = timingValue;
                            GM.Instance.Event(GameEventType.CAR, "ignition_timing_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", ignition.Timing));
                        } else
                        {
                            AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                        }
                    }
					break;
				case ServiceType.Body:
                    // Charges the quote from the last UpdateValue. Each hull is reset to Modifier
                    // 1 and repaired if it is damaged, visibly damaged or is the Body. While the
                    // car still qualifies for restoration, it is marked as Restoring and the
                    // profile count rises. That mark then keeps IsRestorationRequired false for
                    // the car.
                    if(hullList.Count > 0 && hullRepairPrice > 0)
                    {
                        if (playerBalance >= hullRepairPrice)
                        {
                            playerBalance -= hullRepairPrice;
                            foreach (VComp comp in hullList)
                            {
                                if(comp.Modifier != 1.0f || comp.HasVisualDamage() || comp.Id == VComponent.Body)
                                {
                                    comp.Modifier = 1.0f;
                                    comp.Repair();
                                    if(comp.Car != null)
                                    {
                                        Stats stats = comp.Car.Get("Stats", "Root") as Stats;
                                        if(IsRestorationRequired(stats))
                                        {
                                            stats.Restoring = true;
                                            Profile.Instance.restorationCount++;
                                        }
                                    }
                                    GM.Instance.Event(GameEventType.CAR, "body_repair_car", comp.Id.ToString());
                                }
                            }
                        }
                        else
                        {
                            UnsufficientGoods();
                            AudioManager.Instance.PlaySound("sfx.ui.fail");
                        }
                    } else
                    {
                        AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                    }
					break;
			}
			// The balance is written back once here, after whatever case ran.
			GM.Instance.Player.Balance = playerBalance;
			UpdateValue ();

		}

        /// <summary>
        /// Restoration applies to a car that is not the mission car and not already restoring. It
        /// also needs a PriceFactor below 0.8, or below 1.0 with more than 250000 mileage. Example:
        /// 0.9 with 300000 qualifies, but 0.9 with 200000 does not.
        /// </summary>
        private bool IsRestorationRequired(Stats stats)
        {
            return stats != null && !isMissionCar(stats.Car) && !stats.Restoring
                    && (stats.PriceFactor < 0.8f || (stats.PriceFactor < 1.0f && stats.Mileage > 250000f));
        }

        /// <summary>
        /// The mission car is recognised by comparing the mission's missionCar string with the car
        /// object's name.
        /// </summary>
        private bool isMissionCar(CarLogic car)
        {
            Mission mission = MissionControl.Instance.Mission;
            return mission != null && mission.missionCar == car.name;
        }

        private void UnsufficientGoods()
        {
            GM.Instance.Message("message.unsufficient");
        }

        /// <summary>
        /// Charges the paint quote only when the balance strictly exceeds it, sends the Paint
        /// command to all components and saves. The panel closes whether or not payment succeeded.
        /// If no body was cached it looks one up on the Root mount instead of the ChassisMount used
        /// by InitPaintPanel.
        /// </summary>
        public void PayForPaint()
        {
            if (GM.Instance.Player.Balance > paintFullPrice)
            {
                if (body == null)
                {
                    body = GM.Instance.Player.car.Get("Body", "Root") as Body;
                }
                if (body != null)
                {
                    GM.Instance.Player.car.Event(UpdateCommand.InternalCommand, (float)VComp.InternalCommandType.Paint, 0, VComponent.All, SubSystem.None);
                    GM.Instance.Player.Balance -= paintFullPrice;
                    GM.Instance.Event(GameEventType.CAR, "paint_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", paintFullPrice));
                    Profile.Instance.Save();
                }
            }
            else
            {
                UnsufficientGoods();
                AudioManager.Instance.PlaySound("sfx.ui.fail");
            }
            ClosePaintPanel();
        }

        /// <summary>
        /// Same strict balance check as paint. Afterwards an open panel is closed through OnClick,
        /// which also plays the click sound and clears ActivePanel.
        /// </summary>
        public void PayForWash()
        {
            if (GM.Instance.Player.Balance > washPrice)
            {
                GM.Instance.Player.car.Event(UpdateCommand.InternalCommand, (float)VComp.InternalCommandType.Clean, 0, VComponent.All, SubSystem.None);
                GM.Instance.Event(GameEventType.CAR, "wash_car", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F1}", washPrice));
                GM.Instance.Player.Balance -= washPrice;
                Profile.Instance.Save();
            }
            else
            {
                UnsufficientGoods();
                AudioManager.Instance.PlaySound("sfx.ui.fail");
            }
            if (panel.activeSelf)
            {
                OnClick();
            }
        }

        /// <summary>
        /// Every enabled icon receives every UI event. A reply to this icon's paint popup is
        /// recognised by the event name matching the stored popup text. Parking-car changes refresh
        /// the widgets. Oil-type events are only acted on by the Oil icon.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == paintPopup_text)
            {
                GM.Instance.HidePopup();
                if (data == paintPopup_answer_negative)
                {
                    AudioManager.Instance.PlaySound("sfx.ui.onClick");
                    ClosePaintPanel();
                } else
                    if (data == paintPopup_answer_positive)
                {
                    PayForPaint();
                }
            }
            else if (eventName == "selectedParkingCarChanged")
            {
                UpdateValue();
            }
            // Each oil-type change is refused during a mission that disallows buttons, and also
            // when the balance is below the full-change price. Otherwise the price is taken before
            // AddNewOil swaps the part. This depends on motor having been cached by a previous Oil
            // refresh.
            if (serviceType == ServiceType.Oil)
            {
                Mission mission = MissionControl.Instance.Mission;
                switch (eventName)
                {
                    case "change_oiltype_normal":
                        if (mission != null && !mission.AllowButtons())
                        {
                            GM.Instance.Dialog("Charlie", "charlie_stay_with_current_oil", true);
                            return;
                        }
                        if (GM.Instance.Player.Balance < Profile.normalOilPrice * motor.maxOilAmount)
                        {
                            UnsufficientGoods();
                            AudioManager.Instance.PlaySound("sfx.ui.fail");
                            return;
                        }
                        GM.Instance.Player.Balance -= Profile.normalOilPrice * motor.maxOilAmount;
                        AddNewOil(Oil.OilType.Normal);
                        break;
                    case "change_oiltype_sport":
                        if (mission != null && !mission.AllowButtons())
                        {
                            GM.Instance.Dialog("Charlie", "charlie_stay_with_current_oil", true);
                            return;
                        }
                        if (GM.Instance.Player.Balance < Profile.sportOilPrice * motor.maxOilAmount)
                        {
                            UnsufficientGoods();
                            AudioManager.Instance.PlaySound("sfx.ui.fail");
                            return;
                        }
                        GM.Instance.Player.Balance -= Profile.sportOilPrice * motor.maxOilAmount;
                        AddNewOil(Oil.OilType.Sport);
                        break;
                    case "change_oiltype_racing":
                        if (mission != null && !mission.AllowButtons())
                        {
                            GM.Instance.Dialog("Charlie", "charlie_stay_with_current_oil", true);
                            return;
                        }
                        if (GM.Instance.Player.Balance < Profile.racingOilPrice * motor.maxOilAmount)
                        {
                            UnsufficientGoods();
                            AudioManager.Instance.PlaySound("sfx.ui.fail");
                            return;
                        }
                        GM.Instance.Player.Balance -= Profile.racingOilPrice * motor.maxOilAmount;
                        AddNewOil(Oil.OilType.Racing);
                        break;
                }
            }
        }

        /// <summary>
        /// Re-reads the tires, then adjusts pressure either for all tires together or for the
        /// selected one. The event carries the average after a second GetTires, so it reports the
        /// new pressures. Nothing happens when no tire is mounted.
        /// </summary>
        private void ModifyTireValue(float value)
        {
            GetTires();
            if (tires.Count == 0)
            {
                return;
            }
            string tireEvent = "";
            // Unequal tires are first brought to one pressure. Deflating sets all to the lowest
            // plus the step, and inflating sets all to the highest plus the step. Example: 0.4 and
            // 0.5 with a step of +0.025 become 0.525 each. With equal tires newValue stays 0.
            if (tireMode == TireMode.Full)
            {
                float minPressure = float.MaxValue;
                float maxPressure = 0.0f;
                foreach (Tire tire in tires)
                {
                    minPressure = Mathf.Min(minPressure, tire.DefaultPressure);
                    maxPressure = Mathf.Max(maxPressure, tire.DefaultPressure);
                }

                float dif = maxPressure - minPressure;
                float newValue = 0.0f;

                if (value < 0.0f && averagePressure > 0f)
                {
                    if (dif > 0)
                    {
                        // If the lowest pressure is smaller than the step, newValue becomes 0,
                        // which makes the loop below fall back to per-tire steps.
                        if (minPressure >= -value)
                        {
                            newValue = (minPressure + value);
                        }
                        else
                        {
                            newValue = 0f;
                        }
                    }
                    AudioManager.Instance.PlaySound("sfx.ui.deflateTire");
                    tireEvent = "remove_air_car";
                }

                if (value > 0.0f && averagePressure < 1.0f)
                {
                    if (dif > 0)
                    {
                        if (maxPressure <= (1.0f - value))
                        {
                            newValue = (maxPressure + value);
                        }
                        else
                        {
                            newValue = 1f;
                        }
                    }
                    AudioManager.Instance.PlaySound("sfx.ui.inflateTire");
                    tireEvent = "add_air_car";
                }
                // This loop runs whatever the guards above decided. When newValue is 0, each tire
                // instead gets its CurrentPressure plus the step, clamped to 0..1.
                foreach (Tire tire in tires)
                {
                    float newP = newValue == 0.0f ? Mathf.Clamp01(tire.CurrentPressure + value) : Mathf.Clamp01(newValue);
                    tire.Refill(newP);
                }
            }
            else
            {
                // Sound and event only play while there is room to move. The pressure is always
                // clamped to 0..1, and CurrentPressure is set equal to DefaultPressure.
                if (selectedTire != null)
                {
                    if (value > 0.0f && selectedTire.DefaultPressure < 1.0f)
                    {
                        AudioManager.Instance.PlaySound("sfx.ui.inflateTire");
                        tireEvent = "add_air_car";
                    }

                    if (value < 0.0f && selectedTire.DefaultPressure > 0.0f)
                    {
                        AudioManager.Instance.PlaySound("sfx.ui.deflateTire");
                        tireEvent = "remove_air_car";
                    }
                    selectedTire.DefaultPressure = Mathf.Clamp01(selectedTire.DefaultPressure + value);
                    selectedTire.CurrentPressure = selectedTire.DefaultPressure;
                }
            }

            if(tireEvent.Length > 0)
            {
                GetTires();
                GM.Instance.Event(GameEventType.CAR, tireEvent, String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", averagePressure));
            }
        }
	}
}
