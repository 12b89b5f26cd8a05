/*
 * Live product-ID search page of the catalog. OnEnable subscribes to GM UI events, attaches a
 * per-character validator to the input field, fills results for the current text and raises
 * "catalog_input_activete", which ProcessUIEvent answers by focusing the field. Each text change
 * goes through OnValueChanged, which adds or removes the hyphen, then RefreshUI, which rebuilds
 * all result rows from GM.Instance.Shop.Search. Update asks Steam for a floating keyboard on a
 * Steam Deck once per focus.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Steamworks;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class CatalogPageSearch : CatalogPage
    {
        /// <summary>
        /// True only while the input field is both active and focused.
        /// </summary>
        public bool NameEditing
        {
            get
            {
                if (inputField.isActiveAndEnabled && inputField.isFocused)
                {
                    return true;
                }
                return false;
            }
        }

        public RectTransform results;
        public InputField inputField;

        public Sprite dlcIcon;
        public Sprite dlcIconActive;

        /// <summary>
        /// Re-armed whenever the field is unfocused or not on a Steam Deck, so the keyboard is
        /// requested once each time focus arrives.
        /// </summary>
        private bool needsSoftwareKeyboard = false;
        [HideInInspector]
        public CatalogFilter filter;
        /// <summary>
        /// Text length from the previous change, used to tell typing across the hyphen from
        /// deleting back over it.
        /// </summary>
        private int lastLength;

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            inputField.onValidateInput += delegate (string input, int charIndex, char addedChar) { return ValidateInput(input, charIndex, addedChar); };

            RefreshUI(inputField.text);
            GM.Instance.Event(GameEventType.UI, "catalog_input_activete", "", 0.1f);
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        /// <summary>
        /// GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so x is the left
        /// edge, width the top edge length and height the left edge length; y is passed as 0.
        /// </summary>
        private void Update()
        {
            if (SteamUtils.IsSteamRunningOnSteamDeck() && inputField.isFocused)
            {

                if (needsSoftwareKeyboard)
                {
                    // Request Steam to display a software keyboard
                    RectTransform rectTransform = inputField.gameObject.GetComponent<RectTransform>();

                    if (rectTransform != null)
                    {
                        Vector3[] worldCorners = new Vector3[4];
                        rectTransform.GetWorldCorners(worldCorners);

                        int x = Mathf.RoundToInt(worldCorners[1].x);
                        int y = 0;
                        int width = Mathf.RoundToInt(Mathf.Abs(worldCorners[2].x - worldCorners[1].x));
                        int height = Mathf.RoundToInt(Mathf.Abs(worldCorners[0].y - worldCorners[1].y));

                        SteamUtils.ShowFloatingGamepadTextInput(EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine, x, y, width, height);
                    }

                    needsSoftwareKeyboard = false;
                }
            }
            else
            {
                needsSoftwareKeyboard = true;
            }
        }

        /// <summary>
        /// Handler voor UI events.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "catalog_input_activete" && inputField)
                FocusManager.Instance.SetFocus(inputField.gameObject);
        }

        /// <summary>
        /// Returning '\0' makes the InputField reject the character. Position 0 takes a letter,
        /// uppercased; position 3 only a hyphen; every other position only a digit, giving IDs
        /// shaped like "A12-345".
        /// </summary>
        private char ValidateInput(string input, int charIndex, char addedChar)
        {
            // Check first letter.
            if (charIndex == 0)
            {
                if ((addedChar >= 'a' && addedChar <= 'z') || (addedChar >= 'A' && addedChar <= 'Z'))
                    return char.ToUpper(addedChar);
            }
            // The hyphen is at position 3.
            else if (charIndex == 3)
            {
                if (addedChar == '-')
                    return addedChar;
            }
            // Check numbers for the remainder of the string.
            else
            {
                if (addedChar >= '0' && addedChar <= '9')
                    return addedChar;
            }

            return '\0';
        }

        /// <summary>
        /// Example: typing the third character turns "A12" (last length 2) into "A12-"; deleting
        /// from "A12-" (length 4) to "A12" cuts it to "A1", so the digit before the hyphen is
        /// removed too.
        /// </summary>
        public void OnValueChanged(string str)
        {
            if (lastLength == 2 && str.Length == 3)
            {
                str += "-";
                inputField.text = str;
            }
            else if (lastLength == 4 && str.Length == 3)
            {
                str = str.Substring(0, 2);
                inputField.text = str;
            }
            lastLength = str.Length;

            RefreshUI(str);
        }

        /// <summary>
        /// Children are destroyed from the last index down, leaving the result list empty before
        /// new rows are added.
        /// </summary>
        private void RefreshUI(string str)
        {
            for (int i = results.gameObject.transform.childCount - 1; i >= 0; i--)
                Destroy(results.gameObject.transform.GetChild(i).gameObject);

            // catalog.brands and catalog.categories are passed by reference, so Search may change
            // the catalog's own values.
            ShopItem[] items = GM.Instance.Shop.Search(str, 7, filter, ref catalog.brands, ref catalog.categories);

            for (int i = 0; i < items.Length; i++)
                AddItem(items[i], i);

            // Focus is set again after the rebuild so typing continues in the field.
            FocusManager.Instance.SetFocus(inputField.gameObject);
        }

        /// <summary>
        /// Unlike CatalogPageItems.AddItem, only the DLC badge is set here; the cart icon keeps its
        /// template sprite.
        /// </summary>
        public void AddItem(ShopItem item, int index)
        {
            GameObject obj = GetObject("LineItem", results);
            Text[] texts = obj.GetComponentsInChildren<Text>();
            foreach (Text text in texts)
            {
                if (text.name == "Text_ProductID")
                {
                    text.text = item.productID;
                    continue;
                }
                if (text.name == "Text_Name")
                {
                    text.text = item.localizedFullName;
                    continue;
                }
                if (text.name == "Text_Description")
                {
                    text.text = item.detailedInfo;
                    continue;
                }
                if (text.name == "Text_Weight")
                {
                    text.text = I18nExtension.i18n("common.shop.kg", item.mass);
                    continue;
                }
                if (text.name == "Text_Unit")
                {
                    text.text = I18nExtension.i18n("common.shop.unit", item.space);
                    continue;
                }
                if (text.name == "Text_Price")
                {
                    text.text = I18n.Currency(item.GetSellingPrice(catalog.priceFactor), true);
                    continue;
                }
            }
            bool isPurchased = true;
            if (item.contentOrigin != ContentOrigin.BuiltIn)
            {
                isPurchased = DLCManager.Instance.IsPurchased(item.contentOrigin.ToString());
            }
            Image[] images = obj.GetComponentsInChildren<Image>(true);
            foreach (Image image in images)
            {
                if (image.name == "Icon_dlc")
                {
                    if (item.contentOrigin == ContentOrigin.BuiltIn)
                    {
                        image.enabled = false;
                    }
                    else
                    {
                        image.enabled = true;
                        if(isPurchased)
                        {
                            image.sprite = dlcIcon;
                        }
                        else
                        {
                            image.sprite = dlcIconActive;
                        }
                    }
                    
                    continue;
                }
            }
            // Rows are spaced by the shared lineHeight. Example: lineHeight 40, index 2 gives y =
            // -80; before any CatalogPageItems.InitPage it is still -1, so y = index.
            obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -CatalogPageItems.lineHeight * index);
            obj.GetComponentInChildren<ButtonHelper>().data = item.productID;
        }
    }
}
