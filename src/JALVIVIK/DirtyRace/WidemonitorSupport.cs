/*
 * Makes the CanvasScaler match height when the screen's width/height ratio is above 1.8777778 and
 * match width otherwise. For example, 1920x1080 gives 1.78 and matches width, while 2560x1080
 * gives 2.37 and matches height. With delayed set, a wide screen's Canvas starts disabled and is
 * enabled on the first Update. The component then removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class WidemonitorSupport : MonoBehaviour
    {
        public bool delayed = true;

        private void Awake()
        {
            CanvasScaler scaler = GetComponent<CanvasScaler>();
            if (scaler != null)
            {
                bool useHeight = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height > 1.8777778f;
                scaler.matchWidthOrHeight = (useHeight) ? 1 : 0;

                Canvas canvas = GetComponent<Canvas>();
                if (canvas != null && useHeight && delayed)
                {
                    canvas.enabled = false;
                }
            }
        }

        private void Update()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null && delayed)
            {
                canvas.enabled = true;
            }

            Destroy(this);
        }
    }
}
