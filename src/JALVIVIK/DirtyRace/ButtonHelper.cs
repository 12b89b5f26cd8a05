/*
 * Wraps a Button so that clicks play a sound, record the last focus, raise a configured GM event,
 * and can close the root canvas. When processUIEvent is set or a key code is assigned, it also
 * listens to GM.OnUIEvent. A matching UIKeyCode event presses the button, and button_ events whose
 * data equals this GameObject's name enable, disable, show, hide or flash it. Flashing runs
 * FlashButton by InvokeRepeating, pulsing the alpha and scale of the cached icon images. StopFlash
 * restores the colours and scales captured when the images were first collected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Button with name and data that is invoked on event.
	/// Can also specify which uIKeyCode triggers this button
	/// </summary>
	[DisallowMultipleComponent]
    [RequireComponent(typeof(Button))]
	public class ButtonHelper : MonoBehaviour
    {
        /// <summary>
        /// eventType, eventName and data are passed to GM.Instance.Event on click; an empty
        /// eventName means no event is raised.
        /// </summary>
        public GameEventType eventType = GameEventType.UI;
        public string eventName = "";
        public string data = "";
        public bool initiallySelected = false;
        public bool closeOnClick = false;
        /// <summary>
        /// Either this flag or a keyCode other than None makes the component subscribe to
        /// GM.OnUIEvent, so button_ events are ignored when both are unset.
        /// </summary>
        public bool processUIEvent = false;
        public UIKeyCodes keyCode = UIKeyCodes.None;
        private Button button;
        /// <summary>
        /// Kept so OnDestroy can remove exactly the listener that was added.
        /// </summary>
        private UnityAction action;

        /// <summary>
        /// Snapshot of an image's colour and scale at collection time; StopFlash, EnableButton and
        /// DisableButton restore from it. The image field is a reference, so edits through a
        /// foreach copy still reach the real Image.
        /// </summary>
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
        /// <summary>
        /// Step added to alpha per flash tick; FlashButton flips it between -0.05 and +0.08 at the
        /// limits.
        /// </summary>
        private float alphaInc;
        private bool flashing = false;
        /// <summary>
        /// Seconds between FlashButton calls.
        /// </summary>
        private float flashFreq = 0.05f;

        /// <summary>
        /// OnClick handler on this button
        /// </summary>
        void OnClickListener()
        {
            // The last focus is recorded only for buttons on the active layer that take part in
            // navigation.
            if (FocusManager.Instance.ButtonIsOnActiveLayer(button))
            {              
                //Sets the last focus to this object before this panel closes
                if (button.navigation.mode != Navigation.Mode.None)
                {
                    FocusManager.Instance.SetLastFocus(gameObject);
                }
            }

            // A click ends any flash before the event is raised.
            StopFlash();

            AudioManager.Instance.PlaySound("sfx.ui.onClick");

            if (!string.IsNullOrEmpty(eventName))
                GM.Instance.Event(eventType, eventName, data);

            if (closeOnClick)
                Close();
        }

        /// <summary>
        /// Close parent canvas
        /// </summary>
        void Close()
        {
            // Only a root canvas (one with no parent) is destroyed; a nested canvas is left as is.
            Canvas canvas = GetComponentInParent<Canvas>();
            if (canvas != null && canvas.transform.parent == null)
                Destroy(canvas.gameObject);
        }



        /// <summary>
        /// Remove the click listener
        /// </summary>
        void OnDestroy()
        {
            // OnEnable adds the listener only once, when button is still null, so it is removed
            // once here.
            if (button != null && action != null)
                button.onClick.RemoveListener(action);
        }

        /// <summary>
        /// Figure out button color and add events
        /// </summary>
        void OnEnable()
        {
            // If process ui event and keycode is set listen for events
            if (processUIEvent || keyCode != UIKeyCodes.None)
                GM.OnUIEvent += ProcessUIEvent;

            // Load backround images and add click listener to button
            if (button == null)
            {
                // The null check makes this block run on the first enable only, so later enables
                // keep the existing listener and the original colour snapshots.
                images.Clear();
                button = GetComponent<Button>();
                action = () => { OnClickListener(); };
                button.onClick.AddListener(action);

                Image[] tempImages = GetComponentsInChildren<Image>();
                
                // With several images, only those whose names start with icon (case-insensitive)
                // are animated. With exactly one image, that image is used whatever its name; with
                // none, the list stays empty and flashing does nothing.
                if (tempImages.Length > 1)
                {
                    foreach (Image image in tempImages)
                    {
                        if (image.name.StartsWith("icon", true, new CultureInfo("en-US")))
                        {
                            images.Add(new ButtonImage(image));
                        }
                    }
                }
                else if (tempImages.Length == 1)
                {
                    images.Add(new ButtonImage(tempImages[0]));
                }
            }
            
            // Requests focus on every enable, not only the first.
            if (initiallySelected)
                FocusManager.Instance.SetFocus(gameObject);

            // Resets flash state on each enable, since OnDisable cancels the invoke without
            // clearing flashing.
            alphaInc = 1f;
            flashing = false;
        }

        /// <summary>
        /// Unsub events and cancel all invokes
        /// </summary>
        void OnDisable()
        {
            // Mirrors the subscription condition in OnEnable.
            if (processUIEvent || keyCode != UIKeyCodes.None)
                GM.OnUIEvent -= ProcessUIEvent;

            // Stops a running FlashButton repeat while the object is inactive.
            CancelInvoke();
        }

        /// <summary>
        /// Process the events. enable, disable, flashing, show...
        /// </summary>
        public virtual void ProcessUIEvent(string eventName, string data)
        {
            // process key code
            if (button != null && button.interactable && eventName == "UIKeyCode" && data == keyCode.GetString() && FocusManager.Instance.ButtonIsOnActiveLayer(button))
            {
                // A key press counts only when the button is interactable, its key string matches,
                // and FocusManager reports it on the active layer.
                button.onClick.Invoke();
            }

            // process button state chnages
            if (button != null && eventName.StartsWith("button_") && data == gameObject.name)
            {
                // Events addressed to other GameObject names are ignored; an unknown button_
                // suffix does nothing.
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
                        // Show and hide toggle the Button component, not the GameObject or its
                        // images.
                        button.enabled = true;
                        break;
                    case "button_hide":
                        StopFlash();
                        button.enabled = false;
                        break;

                    case "button_flash":
                        // A second button_flash while flashing is ignored, so only one repeat
                        // runs. alphaInc starts at 1.0: if the first alpha is strictly between 0.4
                        // and 1, the first tick jumps straight to 1, and the pulse starts from
                        // there.
                        if (!flashing)
                        {
                            flashing = true;
                            EnableButton();
                            alphaInc = 1.0f;
                            InvokeRepeating("FlashButton", 0f, flashFreq);
                        }
                        break;

                    case "button_no_flash":
                        StopFlash();
                        break;
                }
            }
        }

        void FlashButton()
        {
            // The first image's alpha drives all images, and no change happens while GM is not
            // running. From 1 the alpha falls 0.05 per tick to about 0.4 in about 12 ticks, then
            // rises 0.08 per tick back to 1 in about 8 ticks.
            if (GM.Instance.IsRunning && images != null && images.Count > 0)
            {
                float min = 0.4f;
                float max = 1f;
                float alpha = images[0].image.color.a;

                flashing = true;

                if (alpha >= max)
                    alphaInc = -0.05f;
                else if (alpha <= min)
                    alphaInc = 0.08f;

                alpha += alphaInc;
                alpha = Mathf.Clamp(alpha, min, max);

                // Scale follows alpha: alpha 1 gives 0.7 + 0.5 × 1 = 1.2 times the stored scale,
                // 0.4 gives 0.9, and 0.95 gives 1.175.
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
                // CancelInvoke stops the FlashButton repeat on this component.
                CancelInvoke();

                foreach (ButtonImage button in images)
                {
                    button.image.enabled = true;
                    button.image.color = button.color;
                    button.image.rectTransform.localScale = button.scale;
                }

                flashing = false;
            }
        }

        void EnableButton()
        {
            this.button.interactable = true;

            foreach (ButtonImage button in images)
            {
                button.image.enabled = true;
                // Keeps the original RGB and uses ServiceIcons.activeAlpha for alpha, so the
                // result does not depend on the alpha left by a flash.
                button.image.color = new Color(button.color.r, button.color.g, button.color.b, ServiceIcons.activeAlpha);
                button.image.rectTransform.localScale = button.scale;
            }
        }
        void DisableButton()
        {
            this.button.interactable = false;

            foreach (ButtonImage button in images)
            {
                button.image.enabled = true;
                button.image.color = new Color(button.color.r, button.color.g, button.color.b, ServiceIcons.inactiveAlpha);
                button.image.rectTransform.localScale = button.scale;
            }
        }
    }
}
