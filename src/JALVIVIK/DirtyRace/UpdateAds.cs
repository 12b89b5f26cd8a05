/*
 * Stacks the active children of this object downward, placing each advert, parts category or Image
 * at a running y offset. FixPositions runs on enable, again on the next Update, and on the frame
 * after the newspaper_randomize, dialognewspaperpart_buy and dialognewspaperpart_reject events.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    //Update positions of ad components
    public class UpdateAds : MonoBehaviour
    {
        private bool delayedFix = false;

        private void OnEnable()
        {
            FixPositions();
            GM.OnUIEvent += ProcessUIEvent;
            // Queues a second pass for the first Update after enabling.
            delayedFix = true;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void Update()
        {
            if (delayedFix)
            {
                FixPositions();
                delayedFix = false;
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "newspaper_randomize" || eventName == "dialognewspaperpart_buy" || eventName == "dialognewspaperpart_reject")
            {
                delayedFix = true;
            }
        }

        public void FixPositions()
        {
            float y = -0f;
            
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                RectTransform rt = child.GetComponent<RectTransform>();
                // Inactive children and children without a RectTransform take no space.
                if (rt == null || !child.gameObject.activeSelf)
                    continue;

                AdvertTemplate at = child.gameObject.GetComponent<AdvertTemplate>();
                if (at != null)
                {
                    rt.anchoredPosition = new Vector2(0f, y);
                    // An advert takes its description's preferred height plus 42. For example, a
                    // height of 58 moves y down by 100, and the highlight is sized to 58.
                    y -= (at.description.preferredHeight + 36f + 2f + 4f);
                    at.SetHighlightHeight(at.description.preferredHeight);                    
                }
                    
                // The components are checked separately, so a child with more than one of them is
                // placed for each, and y drops by each height.
                AdvPartsCategory apc = child.gameObject.GetComponent<AdvPartsCategory>();
                if (apc != null)
                {
                    rt.anchoredPosition = new Vector2(0f, y);
                    y -= apc.GetComponent<RectTransform>().sizeDelta.y;
                }

                Image im = child.gameObject.GetComponent<Image>();
                if (im != null)
                {
                    rt.anchoredPosition = new Vector2(0f, y);
                    y -= im.GetComponent<RectTransform>().sizeDelta.y;
                }

                // After every active child, y moves up by 2 and is rounded up. For example, -100
                // becomes -98, and -97.6 becomes -95.6 and then -95.
                y = Mathf.Ceil(y + 2f);
            }
        }
    }
}
