/*
 * Shows GM's FPS and LPS values each frame in a Text on the same object, and colors it by frame
 * rate. The Text starts hidden, so nothing is written until something else enables it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class HUDFPS : MonoBehaviour
    {
        public Text fpsText;

        void Start()
        {
            fpsText = GetComponent<Text>();

            if (fpsText == null)
            {
                // If there is no Text, the component disables itself, so Update never runs against
                // a null field.
                enabled = false;
                return;
            }

            fpsText.enabled = false;
        }

        void Update()
        {
            if (fpsText.enabled)
            {
                float fps = GM.Instance.FPS;
                float lps = GM.Instance.LPS;

                string s = string.Format("FPS:{0:F0} LPS:{1:F0}", fps, lps);
                fpsText.text = s;

                // Below 10 is red, 10 up to under 30 is yellow, and 30 or more is green; for
                // example, 25 gives yellow.
                if (fps < 10)
                    fpsText.color = Color.red;
                else
                {
                    if (fps < 30)
                        fpsText.color = Color.yellow;
                    else
                        fpsText.color = Color.green;
                }
            }
        }
    }
}
