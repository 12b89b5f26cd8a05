/*
 * Recolours and pulses the child images whose names start with prefix, in response to GM.OnUIEvent
 * button_ events addressed to this GameObject's name. Unlike ButtonHelper, it always subscribes
 * while enabled. Its enable restores the captured colour, and its disable dims the captured alpha
 * to a fifth, without touching Button.interactable. Flashing uses the same InvokeRepeating pulse
 * as ButtonHelper. When ButtonHelper is also listening, both components handle the same event,
 * each working on its own image list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Add this to a button to change its colors based on event.
	/// Works similar to Service Icons
	/// </summary>
	[RequireComponent(typeof(ButtonHelper))]
	public class ButtonHelperColorAdjuster : MonoBehaviour
	{
        /// <summary>
        /// Name prefix, matched case-insensitively, that selects which child images this component
        /// animates.
        /// </summary>
        public string prefix;

        private struct ButtonImage
        {
            public Image image;
            public Color color;
            public Vector2 scale;
            public ButtonImage(Image image)
            {
                this.image = image;
                this.color = image.color;
                this.scale = image.rectTransform.localScale;
            }
        }
        private List<ButtonImage> images = new List<ButtonImage>();
        private bool flashing = false;
        private float flashFreq = 0.05f;
        /// <summary>
        /// Per-tick alpha step, reset to 1.0 when a flash starts and flipped to -0.05 or +0.08 at
        /// the limits.
        /// </summary>
        private float alphaInc;
        /// <summary>
        /// Found through GetComponent; ButtonHelper's own RequireComponent guarantees a Button on
        /// this object.
        /// </summary>
        private Button button;

        /// <summary>
        /// Figure out button color and add events
        /// </summary>
        void OnEnable()
        {
            // Subscribed on every enable and removed in OnDisable, so only enabled instances
            // react.
            GM.OnUIEvent += ProcessUIEvent;
            
            // Load backround images with the prefix
            if(button == null)
            {
                // Runs only on the first enable, so the colour and scale snapshots keep the values
                // from that moment.
                images.Clear();
                button = GetComponent<Button>();
                // Includes the button's own Image if it is named with the prefix. Inactive
                // children are not collected.
                Image[] tempImages = GetComponentsInChildren<Image>();

                foreach (Image image in tempImages)
                {
                    if (image.name.StartsWith(prefix, true, new CultureInfo("en-US")))
                    {
                        images.Add(new ButtonImage(image));
                    }
                }
            }
        }

        /// <summary>
        /// Unsub events
        /// </summary>
        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        /// <summary>
        /// Process the events. enable, disable, flashing, show...
        /// </summary>
        public virtual void ProcessUIEvent(string eventName, string data)
        {
            // process button state chnages
            if (button != null && eventName.StartsWith("button_") && data == gameObject.name)
                switch (eventName)
                {
                    case "button_enable":
                        StopFlash();
                        EnableButton();
                        break;

                    case "button_disable":
                        StopFlash();
                        DisableButton();
                        break;

                    case "button_show":
                        StopFlash();
                        button.enabled = true;
                        break;
                    case "button_hide":
                        StopFlash();
                        button.enabled = false;
                        break;

                    case "button_flash":
                        if (!flashing)
                        {
                            flashing = true;
                            EnableButton();
                            // The first tick starts from the first image's alpha; any alpha
                            // strictly between 0.4 and 1 plus 1.0 clamps to 1.
                            alphaInc = 1.0f;
                            InvokeRepeating("FlashButton", 0f, flashFreq);
                        }
                        break;

                    case "button_no_flash":
                        StopFlash();
                        break;
                }
        }

        void FlashButton()
        {
            if (GM.Instance.IsRunning && images != null && images.Count > 0)
            {
                float min = 0.4f;
                float max = 1f;
                // All images take the first image's alpha; with no images or while GM is not
                // running, the tick changes nothing.
                float alpha = images[0].image.color.a;

                flashing = true;

                if (alpha >= max)
                    alphaInc = -0.05f;
                else if (alpha <= min)
                    alphaInc = 0.08f;

                alpha += alphaInc;
                alpha = Mathf.Clamp(alpha, min, max);

                // Alpha 0.4 maps to 0.9 times the stored scale and alpha 1 to 1.2.
                float scaleMod = Mathf.Lerp(0.7f, 1.2f, alpha);

                foreach (ButtonImage button in images)
                {
                    button.image.color = new Color(button.image.color.r, button.image.color.g, button.image.color.b, alpha);
                    button.image.rectTransform.localScale = new Vector2(button.scale.x * scaleMod, button.scale.y * scaleMod);
                }
            }
        }

        void StopFlash()
        {
            if (flashing)
            {
                // Cancels the repeat but, unlike ButtonHelper, leaves Image.enabled alone.
                CancelInvoke();

                foreach (ButtonImage button in images)
                {
                    button.image.color = button.color;
                    button.image.rectTransform.localScale = button.scale;
                }

                flashing = false;
            }
        }

        void EnableButton()
        {
            foreach (ButtonImage button in images)
            {
                // Restores the captured colour exactly, including its alpha, rather than using a
                // fixed active alpha.
                button.image.color = button.color;
                button.image.rectTransform.localScale = button.scale;
            }
        }
        void DisableButton()
        {
            // Scales the captured alpha: 1 becomes 0.2 and 0.5 becomes 0.1, while RGB stays the
            // same.
            float dim = 0.2f;
            foreach (ButtonImage button in images)
            {
                button.image.color = new Color(button.color.r, button.color.g, button.color.b, button.color.a * dim);
                button.image.rectTransform.localScale = button.scale;
            }
        }
    }
}
