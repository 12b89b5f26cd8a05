/*
 * Queues the text of each "achievement" UI event, playing an unlock sound as it arrives, and shows
 * the texts one at a time for displayTime seconds each. Once the last one has timed out with
 * nothing queued, the object destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class AchievementMessage : MonoBehaviour
	{
		public float displayTime = 4.5f;
		public LocalizedText text;
		private Queue<string> achievements = new Queue<string>();
		private float time;

		void Awake()
        {
            text.text = "";
        }

		void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
		}

		void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
		}

		public void ProcessUIEvent(string eventName, string data)
		{
			if (eventName == "achievement")
			{
				achievements.Enqueue(data);
				AudioManager.Instance.PlaySound("sfx.race.unlock");
			}
		}

		void Update()
        {
			// Time stays 0 until the first message is shown, so the object waits for input instead
			// of destroying itself straight away.
			if(time == 0.0f)
			{
				if (achievements.Count > 0)
				{
					Show();
				}
			}
			else if (Time.time > time)
			{
				if (achievements.Count > 0)
				{
					Show();
				}
				else
				{
					GameObject.Destroy(this.gameObject);
				}
			}
        }

		private void Show()
		{
			string line = achievements.Dequeue();
			text.text = line;
			time = Time.time + displayTime;
		}
	}
}
