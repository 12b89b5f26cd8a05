/*
 * When the content is wider than the viewport, eases a ScrollRect's content toward a target and
 * stops for good once any mouse button or the wheel is used. Start fixes target = viewport width /
 * 2 − content width (2000 and 2700 give −1700); each LateUpdate then covers the fixedDeltaTime ×
 * scrollSpeed share of the remaining distance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	[RequireComponent(typeof(ScrollRect))]
	public class GiftScroll : MonoBehaviour {
		public float scrollSpeed = 1.0f;
		ScrollRect scroll;
		RectTransform scrollTransform;
		float target;
		bool cancelAutoScroll;

		void Start () {
			scroll = GetComponent<ScrollRect>();
			scrollTransform = GetComponent<RectTransform>();
			target = -(scrollTransform.sizeDelta.x / 2f );
			target = -(target + scroll.content.sizeDelta.x);
		}

		void LateUpdate()
		{
			if (scrollTransform.sizeDelta.x < scroll.content.sizeDelta.x && !cancelAutoScroll)
			{
				cancelAutoScroll |= Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) || Input.GetAxis("Mouse ScrollWheel") != 0;
				float x = Mathf.Lerp(scroll.content.anchoredPosition.x, target, Time.fixedDeltaTime * scrollSpeed);
				scroll.content.anchoredPosition = new Vector2(x, scroll.content.anchoredPosition.y );
			}
		}
	}

}
