/*
 * Drives an analogue clock and a four-digit display from the float read from GM.Instance.Clock,
 * treating its integer part as hours and its fraction as the share of an hour gone. Awake finds
 * the two hand objects and four digit TextMeshes by child name once. Update then rewrites them
 * only when clockTimer.Tick() returns true, so the display does not refresh every frame. Any part
 * not found stays null and is skipped.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Clock:MonoBehaviour
    {
        VTimer clockTimer = new VTimer(5);
        GameObject hour;
		GameObject minute;
		TextMesh hourSegment1;
		TextMesh hourSegment2;
		TextMesh minuteSegment1;
		TextMesh minuteSegment2;
        static readonly string[] digits = {"0","1","2","3","4","5","6","7","8","9"};

        void Awake()
        {
            var meshrenderers = GetComponentsInChildren<MeshRenderer>(true);
            foreach(var meshRenderer in meshrenderers)
            {
                // Children are searched including inactive ones; if several share a name, the last
                // one returned wins.
                if (meshRenderer.name == "HoursHandle"){
                    hour = meshRenderer.gameObject;
                }else if(meshRenderer.name == "MinutesHandle"){
                    minute = meshRenderer.gameObject;
                }
            }

			var textMeshRenderers = GetComponentsInChildren<TextMesh>(true);
			foreach(var textMeshRenderer in textMeshRenderers)
			{
				if(textMeshRenderer.name == "h1"){
					hourSegment1 = textMeshRenderer;
				}
				if(textMeshRenderer.name == "h2"){
					hourSegment2 = textMeshRenderer;
				}
				if(textMeshRenderer.name == "m1"){
					minuteSegment1 = textMeshRenderer;
				}
				if(textMeshRenderer.name == "m2"){
					minuteSegment2 = textMeshRenderer;
				}
			}
        }

		// Update is called once per frame
		void Update ()
		{
            if(clockTimer.Tick()){
                float totalTime = GM.Instance.Clock ;
                if (hourSegment1 != null && hourSegment2 != null)
                {
                    int hours = (int)totalTime;
                    // Splits the whole hours into two digits, e.g. 14.5 gives hours 14, h2 "4" and
                    // h1 (14 - 4) / 10 = 1.
                    hourSegment2.text = digits[(int)(hours % 10)];
                    hourSegment1.text = digits[(int)((hours - (hours % 10)) / 10)];
                }
                float normalizedHour = totalTime;
                // Folds the 24-hour value onto a 12-hour dial: 15.5 becomes 3.5, then 3.5 / 12 ≈
                // 0.292, about 105 degrees around the local X axis.
                if (normalizedHour >= 12f)
                {
                    normalizedHour -= 12f;
                }
                normalizedHour = normalizedHour / 12f;
                if (hour != null)
                {
                    hour.transform.localRotation = Quaternion.Euler((360 * normalizedHour), 0, 0);
                }

                // The fraction turns the minute hand once per hour, e.g. 0.5 gives 180 degrees and
                // the digits "3" and "0".
                float minutes = totalTime - Mathf.Floor(totalTime);
				if (minute != null)
				{
					minute.transform.localRotation = Quaternion.Euler((360 * minutes), 0, 0);
                }

				if (minuteSegment1 != null && minuteSegment2 != null)
				{
					int minutesBased = (int)(minutes * 60);
					minuteSegment2.text = digits[(int)(minutesBased % 10)];
					minuteSegment1.text = digits[(int)((minutesBased - (minutesBased % 10)) / 10)];
				}
            }
		}
}
}
