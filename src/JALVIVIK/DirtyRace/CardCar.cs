/*
 * Fills a car info card from the player's current car and enables or disables the select-car
 * button from the car count and edit state. While enabled, the card redraws once on enable, on a
 * "Changed" car event, and on a "CarLift" UI event carrying "Lowered".
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
namespace JALVIVIK.DirtyRace
{
    public class CardCar : MonoBehaviour
    {
        [SerializeField]
        private Text typeValue = null;

        [SerializeField]
        private Text yearValue = null;

        [SerializeField]
        private Text mileageValue = null;

        [SerializeField]
        private Text maxspeedValue = null;

        [SerializeField]
        private Text sellPriceValue = null;

        [SerializeField]
        private Text powerValue = null;

        [SerializeField]
        private Button selectCar = null;

        [SerializeField]
        private Text selectCarText = null;


        public Text TypeValue { get => typeValue; set => typeValue = value; }
        public Text YearValue { get => yearValue; set => yearValue = value; }
        public Text MileageValue { get => mileageValue; set => mileageValue = value; }
        public Text MaxspeedValue { get => maxspeedValue; set => maxspeedValue = value; }
        public Text SellPriceValue { get => sellPriceValue; set => sellPriceValue = value; }
        public Text PowerValue { get => powerValue; set => powerValue = value; }
        public Button SelectCar { get => selectCar; set => selectCar = value; }
        public Text SelectCarText { get => selectCarText; set => selectCarText = value; }

        private void OnEnable()
        {
            // These handlers are reached through the type, so they are static subscriptions.
            // OnDisable removes them so that a disabled card stops redrawing.
            GM.OnCarEvent += this.ProcessCarEvent;
            GM.OnUIEvent += this.ProcessUIEvent;

            UpdateCard();
        }

        private void UpdateCard()
        {
            // With no player the method returns early, so the card keeps its previous texts.
            if (GM.Instance.Player == null) return;
            CarLogic car = GM.Instance.Player.car;

            if (car != null)
            {
                if (typeValue != null) typeValue.text = car.Model;
                if (yearValue != null) yearValue.text = car.ModelYear.ToString();
                if (mileageValue != null) mileageValue.text = car.Mileage.ToString();
                if (maxspeedValue != null) maxspeedValue.text = car.TopSpeed.ToString();
                if (sellPriceValue !=null) sellPriceValue.text = car.SellPrice.ToString();
                if (powerValue != null) powerValue.text = car.Power.ToString();
            } else {
                // With no car the texts show "N/A". This branch writes without null checks, so
                // these fields must be assigned.
                typeValue.text = "N/A";
                yearValue.text = "N/A";
                mileageValue.text = "N/A";
                sellPriceValue.text = "N/A";
                powerValue.text = "N/A";
            }

            // Selection is enabled when there is more than one car and the current car is in
            // Editing, or when there is at least one car and none is current. For example, 2 cars
            // with the current one in Editing enables it, while 1 car that is current disables it.
            if ((GM.Instance.Player.NumberOfCars > 1 && car != null && car.EditMode == CarLogic.MechanicMode.Editing) || (GM.Instance.Player.NumberOfCars > 0 && car == null))
            {
                if (selectCarText != null) selectCarText.color = new Color(selectCarText.color.r, selectCarText.color.g, selectCarText.color.b, 1.0f);
                if (selectCar != null) selectCar.interactable = true;
            }
            else
            {
                // The disabled state dims the label to 30% alpha and keeps its RGB.
                if (selectCarText != null) selectCarText.color = new Color(selectCarText.color.r, selectCarText.color.g, selectCarText.color.b, 0.3f);
                if (selectCar != null) selectCar.interactable = false;
            }
        }

        void OnDisable()
        {
            GM.OnCarEvent -= this.ProcessCarEvent;
            GM.OnUIEvent -= this.ProcessUIEvent;
        }

        void ProcessCarEvent(string eventName, string data)
        {
            // Unity's overloaded == reports a destroyed component as null, so a handler reached
            // after destruction returns before touching any texts.
            if (this == null) return;
            if (eventName == "Changed")
            {
                UpdateCard();
            }
        }

        void ProcessUIEvent(string eventName, string data)
        {
            if (this == null) return;
            if (eventName == "CarLift")
            {
                if (data == "Lowered") UpdateCard();
            }
        }

        public void ClickedOutside()
        {
            GM.Instance.HideWindow("CarInfo", false);
        }
    }
}
