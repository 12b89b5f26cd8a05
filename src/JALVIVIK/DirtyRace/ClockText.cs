/*
 * Each frame, shows the value read from GM.Instance.Clock as HH:MM in a child Text named Clock:
 * 9.75 becomes 9 hours and floor(0.75 × 60) = 45 minutes, printed "09:45".
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class ClockText:MonoBehaviour
	{
		Text text;
		
		void Awake()
		{
			var textMeshRenderers = GetComponentsInChildren<Text>(true);
            foreach(var textMeshRenderer in textMeshRenderers)
            {
                if(textMeshRenderer.name == "Clock"){
					text = textMeshRenderer;
                }
            }
		}
		
		// Update is called once per frame
		void Update ()
		{
			if(text != null){
				float totalTime = GM.Instance.Clock ;
				float hours = Mathf.Floor(totalTime);
				float minutes = Mathf.Floor((GM.Instance.Clock - Mathf.Floor(GM.Instance.Clock)) * 60);
				text.text = string.Format("{0:00}:{1:00}", hours, minutes);
			}
		}
	}
}
