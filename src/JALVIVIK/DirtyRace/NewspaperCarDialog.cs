/*
 * Shows a newspaper ad for one car: the ad text with its price, a photo, a favorite marker and a
 * spec sheet. SetAd fills the view, but only for an ad that lists exactly one item. While enabled,
 * the dialog listens for UI events that refresh the favorite marker or answer reject or buy. Both
 * answers close it through OnMenuButtonDown, which destroys the UI and reports
 * "car_ad_dialog_closed" with the ad id. Specs for a car the player does not own come from a
 * temporary car instance that is created, read and removed within SetAd.
 */
using System;
using Rewired;
using JALVIVIK.Vehicle;
using UnityEngine.UI;
using UnityEngine;


namespace JALVIVIK.DirtyRace
{
    public class NewspaperCarDialog : MonoBehaviour, IFocusHandler
    {
        public Text speaker = null;
        public Text text = null;
        public Image carPic = null;
        public Image favoriteOn = null;
        public Image favoriteOff = null;
        public Text type;
        public Text year;
        public Text motorText;
        public Text licensePlate;
        public Text power;
        public Text topSpeed;
        public Text milage;
        public Text fuel;

        private CanvasGroup canvasGroup;
        /// <summary>
        /// Set by SetAd; OnMenuButtonDown reads ad.id, so SetAd must run before the dialog can
        /// close.
        /// </summary>
        private Ad ad = null;
        
        void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
        }
        
        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
        }

        public void SetAd(string speakerName, Ad ad)
        {
            this.ad = ad;
            // The ad is stored even on this early return, so the favorite marker and closing still
            // work while the fields stay unfilled.
            if (ad.items.Length != 1)
                return;

            string carName = ad.items[0];

            if (speaker != null)
            {
                speaker.text = speakerName;
            }
            
            if (text != null)
            {
                // Lays out the intro text, the ad's own text, then the price label and the price
                // followed by "$", separated by blank lines.
                string adText = String.Format("{0}\n\n{1}\n\n{2} {3}$", I18nExtension.i18n("dialog.ad_buy1.text"), ad.Text, I18nExtension.i18n("dialog.ad_buy1.text2"), ad.price);
                text.text = I18nExtension.unescape(adText);
            }

            if (carPic != null)
            {
                string carPath = NewspaperUI.carPhotoPath + carName;

                // Resources is tried first with a DLC fallback; if both fail, the previous sprite
                // remains.
                Sprite carSprite = Resources.Load<Sprite>(carPath);

                if (carSprite == null)
                {
                    carSprite = DLCManager.Instance.LoadSprite(carPath);
                }

                if(carSprite != null)
                    carPic.sprite = carSprite;
            }

            UpdateFavoriteButton();

            // Specs are filled only when the player does not own the car; for an owned car the
            // labels keep their current contents.
            if (!GM.Instance.Player.HasCar(ad.items[0]))
            {
                // PrepareForCar runs before GetCar, and the car is removed again after reading.
                VFactory.Instance.PrepareForCar(carName);
                CarLogic car = GM.Instance.GetCar(carName, "");
                if (car != null)
                {
                    type.text = car.carBrand;
                    Stats stats = (Stats)car.Get("Stats", "Root");
                    Motor motor = (Motor)car.Get("Motor", "Root");

                    if (stats != null)
                    {
                        year.text = stats.ModelYear.ToString();

                        milage.text = I18n.Number(stats.Mileage);

                        topSpeed.text = stats.TopSpeed.ToString("F0") + " Km/h";

                        licensePlate.text = stats.NumberPlate;
                    }

                    if(motor != null)
                    {
                        motorText.text = I18nExtension.i18n("vcomp.name." + motor.name);

                        // Shows ActualHP once the motor is initialized, otherwise its HP value.
                        power.text = motor.Inited ? motor.ActualHP.ToString("F0") + " HP" : motor.HP.ToString("F0") + " HP";

                        // Example: a fuelEconomy of 0.0085 is shown as "8.5L/100 Km".
                        fuel.text = (motor.fuelEconomy * 1000).ToString("F1") + "L/100 Km";
                    }

                    GM.Instance.RemoveCar(car.name, false);
                }
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "answer_favorite":
                    UpdateFavoriteButton();
                    break;
                case "dialognewspapercar_reject":
                    // Reject closes the dialog before sending its answer, while buy sends its
                    // answer first and then closes.
                    OnMenuButtonDown();
                    GM.Instance.Event(GameEventType.UI, "answer_reject_ad");
                    break;
                case "dialognewspapercar_buy":
                    GM.Instance.Event(GameEventType.UI, "answer_buy_ad");
                    OnMenuButtonDown();
                    break;
                default:
                    break;
            }
        }

        private void UpdateFavoriteButton()
        { 
            if (ad != null)
            {
                if (favoriteOn != null)
                    favoriteOn.enabled = ad.favorite;
                if (favoriteOff != null)
                    favoriteOff.enabled = !ad.favorite;
            }
            else
            {
                // With no ad, the marker shows the not-favorite state.
                favoriteOn.enabled = false;
                favoriteOff.enabled = true;
            }
        }
        
        private void OnMenuButtonDown()
        {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.RemoveHints();
            // The UI is destroyed by this GameObject's name.
            GM.Instance.DestroyUI(gameObject.name);
            GM.Instance.Event(GameEventType.UI, "car_ad_dialog_closed", ad.id);
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Focus goes to the child button named "Btn_Buy"; without one, the result is FAIL.
            foreach (Button b in transform.GetComponentsInChildren<Button>())
            {
                if (b.name == "Btn_Buy")
                {
                    FocusManager.Instance.SetFocus(b.gameObject);
                    return FindFocusResult.SUCCESS;
                }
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
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            if (cg == null)
            {
                return false;
            }

            return HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            if (cg == null)
            {
                return false;
            }

            return HasCanvasGroup(cg);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return this.canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
