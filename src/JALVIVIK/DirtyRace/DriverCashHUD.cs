/*
 * Shows the player's balance as currency text. It re-reads the player from GM and refreshes on
 * each enable, and refreshes again on every "Balance" game event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class DriverCashHUD : MonoBehaviour
    {
        public Text balance;
        public Driver driver;

        void Awake()
        {
            driver = GM.Instance.Player;
        }

        private void OnEnable()
        {
            GM.OnGameEvent += UpdateBalance;
            driver = GM.Instance.Player;
            UpdateBalance();
        }

        private void OnDisable()
        {
            GM.OnGameEvent -= UpdateBalance;
        }

        /// <summary>
        /// Other game events are ignored.
        /// </summary>
        void UpdateBalance(string eventName, string data)
        {
            if (eventName == "Balance")
            {
                UpdateBalance();
            }
        }

        void UpdateBalance()
        {
            balance.text = I18n.Currency(driver.Balance, true);
        }
    }
}
