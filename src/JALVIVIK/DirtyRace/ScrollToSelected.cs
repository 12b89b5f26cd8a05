/*
 * Keeps the currently selected UI element inside this scroll view's visible area. Each frame,
 * LateUpdate checks whether the selection is an active descendant of this object, then nudges the
 * content vertically until the selection's edges fall within the viewport. Any mouse click or
 * wheel movement pauses this until the selection changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Component to automatically scroll to highlighted selectables in a scrollview.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollToSelected : MonoBehaviour
    {
        public float scrollSpeed = 3f;

        private ScrollRect scroll;

        /// <summary>
        /// Reused buffers that GetWorldCorners fills with four corners, so no array is allocated
        /// per frame.
        /// </summary>
        private Vector3[] scrollCorners = new Vector3[4];

        private Vector3[] selectionCorners = new Vector3[4];

        private RectTransform scrollTransform;

        private GameObject lastSelection;

        /// <summary>
        /// Stays true from the first mouse press or wheel movement until a different object becomes
        /// selected.
        /// </summary>
        private bool cancelAutoScroll;

        private void Start()
        {
            scroll = GetComponent<ScrollRect>();
            scrollTransform = GetComponent<RectTransform>();
        }

        private void LateUpdate()
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;

            // Selections outside this scroll view are ignored, and so is a frame with no
            // selection.
            if (selected == null || !selected.activeInHierarchy || !selected.transform.IsChildOf(transform))
            {
                return;
            }

            // on a new selection, enable auto scroll
            if (selected != lastSelection)
                cancelAutoScroll = false;

            // on user scrolling, disable auto scroll
            lastSelection = selected;
            // The OR-assignment keeps the flag set on later frames even when there is no new
            // input.
            cancelAutoScroll |= Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)
                || Input.GetMouseButtonDown(2) || Input.GetAxis("Mouse ScrollWheel") != 0;


            RectTransform rectTransform = selected.GetComponent<RectTransform>();
            if (rectTransform != null && !cancelAutoScroll)
            {
                UpdateScrollToSelected(rectTransform);
            }
        }

        private void UpdateScrollToSelected(RectTransform rectTransform)
        {
            scrollTransform.GetWorldCorners(scrollCorners);
            rectTransform.GetWorldCorners(selectionCorners);

            float delta = 0;
            // Index 0 is the bottom-left corner and index 1 is the top-left corner. For example, a
            // selection bottom at y=40 against a viewport bottom at y=100 gives delta -60, which
            // raises the content by 60.
            if (selectionCorners[0].y < scrollCorners[0].y) delta += selectionCorners[0].y - scrollCorners[0].y;
            if (selectionCorners[1].y > scrollCorners[1].y) delta += selectionCorners[1].y - scrollCorners[1].y;

            if (delta != 0)
            {
                float y0 = scroll.content.anchoredPosition.y;
                // Only a fraction of the gap is covered each frame: with scrollSpeed 3 and a step
                // of 0.02, that fraction is 0.06, so the scroll eases in.
                float y1 = Mathf.Lerp(y0, y0 - delta, Time.fixedDeltaTime * scrollSpeed);
                scroll.content.anchoredPosition = new Vector2(0, y1);
            }
        }
    }
}
