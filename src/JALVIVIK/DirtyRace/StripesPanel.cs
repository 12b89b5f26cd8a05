/*
 * Edits a stripe bitmask held by the ServiceIcon two levels up, with one toggle per bit. On
 * enable, it builds the toggle list, reads the mask into the toggles, loads a preview sprite per
 * toggle for the car's brand and body variant, and registers with FocusManager; OnDisable
 * unregisters. ToggleChanged rebuilds the mask from the toggles and writes it back to the
 * ServiceIcon. The focus-handler methods gate input through this panel's CanvasGroup.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class StripesPanel : MonoBehaviour, IFocusHandler
    {
        /// <summary>
        /// Bitmask copied from the ServiceIcon: bit 0 is stripeA and bit 7 is stripeH.
        /// </summary>
        public int stripes;

        public Toggle stripeA;
        public Toggle stripeB;
        public Toggle stripeC;
        public Toggle stripeD;
        public Toggle stripeE;
        public Toggle stripeF;
        public Toggle stripeG;
        public Toggle stripeH;
        
        private Toggle[] toggles;
        
        private ServiceIcon serviceicon;
        
        private CanvasGroup canvasGroup;
        
        public string stripePhotoPath = "UI/StripePreviews/";
        
        void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            // The array order sets which bit each toggle maps to; it is rebuilt on every enable.
            toggles = new[] { stripeA, stripeB, stripeC, stripeD, stripeE, stripeF, stripeG, stripeH };

            // Expects the ServiceIcon on this object's grandparent; InitStripes reads it right
            // after.
            serviceicon = gameObject.transform.parent.parent.gameObject.GetComponent<ServiceIcon>();

            InitStripes();
            FocusManager.Instance.ShowHints(Hint.Origin.BottomLeft, Hint.Orientation.Vertical, 
                HintID.SubmitCancel, new Vector2(0.0f, 90f));
            FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, gameObject);
        }

        private void OnDisable()
        {
            FocusManager.Instance.SubtractCanvasGroupFromActiveLayer(this);
        }

        private void InitStripes()
        {
            stripes = serviceicon.stripeType;
            int i = 0;
            string overviewPic = "";
            if (GM.Instance.Player != null && GM.Instance.Player.car != null)
            {
                Vehicle.Body body = (Vehicle.Body)GM.Instance.Player.car.Get("Body", "Root");
                if (body != null)
                {
                    // Order matters. "_SE_convertible" names do not end with "_SE", but they do
                    // end with "_convertible", so they must be tested before the plain convertible
                    // case.
                    if (body.name.EndsWith("_pickup"))
                    {
                        overviewPic = "_pickup";
                    } 
                    else if (body.name.EndsWith("_SE"))
                    {
                        overviewPic = "_SE";
                    } 
                    else if (body.name.EndsWith("_SE_convertible"))
                    {
                        overviewPic = "_SE_convertible";
                    } 
                    else if (body.name.EndsWith("_convertible"))
                    {
                        overviewPic = "_convertible";
                    }
                }
            }
            foreach (Toggle toggle in toggles)
            {
                // For example, stripes = 5 (binary 101) turns on stripeA and stripeC.
                int currentMask = 1 << i;
                toggle.isOn = ((stripes & currentMask) != 0);
                // i is incremented before the sprite name is built, so names are 1-based: stripeA
                // loads path + brand + variant + "_1".
                i++;

                // With no brand, the backgrounds keep whatever sprite and colour they already
                // have.
                if (serviceicon.brand != null)
                {
                    Sprite sprite = (Sprite)Resources.Load<Sprite>(stripePhotoPath + serviceicon.brand + overviewPic 
                    + "_" + i.ToString());
                    foreach (Image image in toggle.GetComponentsInChildren<Image>())
                    {
                        if (image.name == "Background")
                        {
                            if (sprite != null)
                            {
                                image.sprite = sprite;
                                image.color = Color.white;
                            }
                            else
                            {
                                // When the preview is missing, the background turns black and
                                // keeps its previous sprite.
                                image.color = Color.black;
                            }
                        }
                    }
                }
            }
        }

        public void ToggleChanged()
        {
            int stripeType = 0;
            int i = 0;
            foreach (Toggle toggle in toggles)
            {
                // For example, only stripeA and stripeC on gives 1 + 4 = 5.
                stripeType += toggle.isOn ? 1 << i : 0;
                i++;
            }

            // The new mask goes to the ServiceIcon and UpdateValue is called; the panel's own
            // stripes field is left unchanged.
            serviceicon.stripeType = stripeType;
            serviceicon.UpdateValue();
        }
        
        private void LockToggle(int toLock)
        {
            // toLock is 1-based: 1 is stripeA and 8 is stripeH; values outside 1..8 index out of
            // range.
            toggles[toLock-1].enabled = false;
        }
        
        private void UnlockToggle(int toUnlock)
        {
            toggles[toUnlock-1].enabled = true;
        }
        
        public FindFocusResult FindFocus(bool force)
        {
            // The panel offers no focus search of its own.
            return FindFocusResult.UNIMPLEMENTED;
        }

        public void EnableInteraction()
        {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            // A button counts as part of the panel only when its nearest CanvasGroup up the
            // hierarchy is this panel's; one inside a nested CanvasGroup does not.
            CanvasGroup canvasGroupInParent = button.gameObject.GetComponentInParent<CanvasGroup>();
            return canvasGroupInParent != null && HasCanvasGroup(canvasGroupInParent);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup canvasGroupInParent = obj.GetComponentInParent<CanvasGroup>();
            return canvasGroupInParent != null && HasCanvasGroup(canvasGroupInParent);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
