/*
 * Refreshes the HUD every frame. The player's name is always written; the car name is written only
 * when the player has a car, so the last shown name stays while there is none.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace JALVIVIK.DirtyRace
{
	public class CarInfoHUD : MonoBehaviour
	{
		public Text playerNameText;
        public Text carNameText;
		public Text carStatusText;
        public Text upradesTxt;
        public Button upgradeButton;

		void OnEnable()
		{
		}
		
		void Update()
		{
            CarLogic car = GM.Instance.Player.car;
            playerNameText.text = GM.Instance.Player.Name;

            if (car != null)
            {
                carNameText.text = car.Name;
            }
		}

        public void Upgrade()
        {
        }
    }
}
