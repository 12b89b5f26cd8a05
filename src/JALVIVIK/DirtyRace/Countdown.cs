/*
 * Shows countdown values from race "Countdown" events. At "0" it shows the localized zero message
 * and destroys its object one second later. While enabled, it is subscribed to race events and
 * registers OnMenuButtonDown; OnDisable removes both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class Countdown : MonoBehaviour 
	{
		public Text counter;

		void Awake()
		{
		}
		void OnEnable()
		{
			GM.OnRaceEvent += this.ProcessRaceEvent;
			GM.Instance.RegisterMenuButtonHandler(this.OnMenuButtonDown);
		}

		void OnDisable()
		{
			GM.OnRaceEvent -= this.ProcessRaceEvent;
			GM.Instance.UnregisterMenuButtonHandler(this.OnMenuButtonDown);
		}

		public void ProcessRaceEvent(string eventName, string data)
		{
			if (counter == null) return;
			if (eventName == "Countdown")
			{
                if (data == "0")
                {
                    counter.text = "message.countdown_zero".i18n();
                    Destroy(this.gameObject, 1.0f);
                }
                else
                {
                    counter.text = data;
                }
			}
		}

        void OnMenuButtonDown()
        {
        }
    }
}
