/*
 * Lays out one printed catalog page of shop items as rows stacked downward under a page header.
 * InitPage must run first: it chooses a brand header sprite or a localized title, resets the free
 * height and start position from the "Items_Field" area, and on first use measures row and header
 * heights into static fields that every page shares. The caller then checks each item with
 * HasSpaceForItem and places it with AddItem. AddItem inserts a group header whenever the item's
 * category (icon mode) or type (plain mode) differs from lastCategory, then fills the item row,
 * moving pos down and reducing remainingSpace by the same amounts HasSpaceForItem counted.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class CatalogPageItems : CatalogPage
    {
        public Image imageHeader;
        public LocalizedText titleHeader;

        [Header("Header sprite references")]
        public Sprite headerWalea;
        public Sprite headerWanja;
        public Sprite headerButhanbang;
        public Sprite headerJingu;
        public Sprite headerNarnoo;
        public Sprite headerMagura;
        public Sprite headerPanania;
        public Sprite headerEuroa;
        public Sprite headerCamira;
        public Sprite headerKanji;
        public Sprite headerBurnu;

        public Sprite cartIcon;
        public Sprite cartIconDlc;
        public Sprite dlcIcon;
        public Sprite dlcIconActive;

        [Header("Category sprite references")]
        public Sprite categoryCooling;
        public Sprite categoryElectric;
        public Sprite categoryMotorElectric;
        public Sprite categoryInterior;
        public Sprite categoryEngine;
        public Sprite categoryBrake;
        public Sprite categoryFilter;
        public Sprite categorySuspension;
        public Sprite categoryDrive;
        public Sprite categorySwaybar;
        public Sprite categoryBattery;
        public Sprite categoryGear;
        public Sprite categoryExhaust;
        public Sprite categorySupercharger;
        public Sprite categorySteering;
        public Sprite categoryWing;
        public Sprite categoryCarburetor;
        public Sprite categoryRim;
        public Sprite categoryTire;
        public Sprite categoryWheel;

        /// <summary>
        /// Height of one item row, with -1 meaning not yet measured; static, so it is set once by
        /// the first InitPage and also used by CatalogPageSearch to space its result rows.
        /// </summary>
        public static float lineHeight = -1f;

        /// <summary>
        /// Both header heights stay 0 until the first InitPage measures them, so space checks made
        /// before that ignore headers.
        /// </summary>
        private static float headerHeightWithIcons = 0;
        private static float headerHeight = 0;
        /// <summary>
        /// Anchored position where the next header or row is placed; y only decreases as rows are
        /// added.
        /// </summary>
        private Vector2 pos = Vector2.zero;
        /// <summary>
        /// Height still free on this page, reset by InitPage and reduced by every header and row
        /// AddItem places.
        /// </summary>
        private float remainingSpace;
        /// <summary>
        /// Holds a category string in icon mode and a type string in plain mode, so a page should
        /// use one mode throughout for the comparison to mean anything.
        /// </summary>
        private string lastCategory;

        private void OnEnable()
        {

        }

        /// <summary>
        /// Counts one row plus a header if the item starts a new group, mirroring what AddItem
        /// consumes. Example: lineHeight 40, headerHeightWithIcons 60, remainingSpace 90: an item
        /// in a new category needs 100 and returns false, one in the current category needs 40 and
        /// returns true.
        /// </summary>
        public bool HasSpaceForItem(ShopItem item, bool withIcons = false)
        {
            float spaceNeeded = lineHeight;

            if (withIcons)
            {
                if (lastCategory != item.category.ToString())
                    spaceNeeded += headerHeightWithIcons;
            }
            else
            {
                if (lastCategory != item.type.ToString())
                    spaceNeeded += headerHeight;
            }

            return remainingSpace >= spaceNeeded;
        }

        /// <summary>
        /// Does not check space itself, so calling it without HasSpaceForItem can push rows past
        /// the bottom of the field.
        /// </summary>
        public void AddItem(ShopItem item, bool withIcons = false)
        {
            if(withIcons)
            {
                if(lastCategory != item.category.ToString())
                {
                    // The header takes the current pos before the item row, so the row ends up
                    // directly beneath it.
                    GameObject header = GetObject("LineHeaderWithIcons", this.transform);
                    header.GetComponent<RectTransform>().anchoredPosition = pos;
                    pos.y -= headerHeightWithIcons;
                    remainingSpace -= headerHeightWithIcons;

                    foreach (LocalizedText text in header.GetComponentsInChildren<LocalizedText>())
                    {
                        if (text.name == "Text_Header")
                        {
                            text.Key = "vcomp.category." + item.category.ToString();
                        }
                    }
                    foreach (Image image in header.GetComponentsInChildren<Image>())
                    {
                        if (image.name == "Image_Parts")
                        {
                            UpdateCategoryImage(image, item.category);
                        }
                    }
                }

                // Updated after the header check so the next item of the same category adds no
                // header.
                lastCategory = item.category.ToString();
            }
            else
            {
                if (lastCategory != item.type.ToString())
                {
                    GameObject header = GetObject("LineHeader", this.transform);
                    header.GetComponent<RectTransform>().anchoredPosition = pos;
                    pos.y -= headerHeight;
                    remainingSpace -= headerHeight;

                    foreach (LocalizedText text in header.GetComponentsInChildren<LocalizedText>())
                    {
                        if (text.name == "Text_Header")
                        {
                            text.Key = "vcomp.id." + item.type.ToString();
                        }
                    }
                }

                lastCategory = item.type.ToString();
            }

            // Children are matched by object name; a text child whose name is not listed keeps its
            // template text.
            GameObject obj = GetObject("LineItem", this.transform);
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
            // Built-in content always counts as purchased; only DLC origins are checked with
            // DLCManager, by the enum name as a string.
            bool isPurchased = true;
            if(item.contentOrigin != ContentOrigin.BuiltIn)
            {
                isPurchased = DLCManager.Instance.IsPurchased(item.contentOrigin.ToString());
            }
            // Includes inactive children so the icons are found even if the template hides them.
            Image[] images = obj.GetComponentsInChildren<Image>(true);
            foreach (Image image in images)
            {
                if (image.name == "Icon_Cart")
                {
                    // The plain cart icon is shown for built-in or owned DLC items, the DLC cart
                    // icon only for unowned DLC.
                    if (item.contentOrigin == ContentOrigin.BuiltIn || isPurchased)
                    {
                        image.sprite = cartIcon;
                    }
                    else
                    {
                        image.sprite = cartIconDlc;
                    }

                    image.SetNativeSize();
                    continue;
                }
                if (image.name == "Icon_dlc")
                {
                    // The DLC badge is hidden for built-in items; for DLC items dlcIcon marks
                    // owned content and dlcIconActive unowned content.
                    if(item.contentOrigin == ContentOrigin.BuiltIn)
                    {
                        image.enabled = false;
                    }
                    else
                    {
                        image.enabled = true;

                        if (isPurchased)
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
            // The row goes at pos, then pos and remainingSpace drop by one row height, matching
            // HasSpaceForItem.
            obj.GetComponent<RectTransform>().anchoredPosition = pos;
            pos.y -= lineHeight;
            remainingSpace -= lineHeight;
            // The row template must contain a ButtonHelper, or the next line fails; its data
            // carries the product ID.
            ButtonHelper button = obj.GetComponentInChildren<ButtonHelper>();
            button.data = item.productID;
        }

        /// <summary>
        /// The header string is compared with Brand names; lastCategory comes from the caller so a
        /// group continued from the previous page does not repeat its header.
        /// </summary>
        public void InitPage(string header, string lastCategory)
        {
            this.lastCategory = lastCategory;
            titleHeader.enabled = false;
            imageHeader.enabled = true;

            if (header == Brand.Walea.ToString())
            {
                imageHeader.sprite = headerWalea;
            }
            else if (header == Brand.Wanja.ToString())
            {
                imageHeader.sprite = headerWanja;
            }
            else if (header == Brand.Buthanbang.ToString())
            {
                imageHeader.sprite = headerButhanbang;
            }
            else if (header == Brand.Narnoo.ToString())
            {
                imageHeader.sprite = headerNarnoo;
            }
            else if (header == Brand.Jingu.ToString())
            {
                imageHeader.sprite = headerJingu;
            }
            else if (header == Brand.Magura.ToString())
            {
                imageHeader.sprite = headerMagura;
            }
            else if (header == Brand.Panania.ToString())
            {
                imageHeader.sprite = headerPanania;
            }
            else if (header == Brand.Euroa1.ToString() || header == Brand.Euroa2.ToString())
            {
                imageHeader.sprite = headerEuroa;
            }
            else if (header == Brand.Burnu.ToString())
            {
                imageHeader.sprite = headerBurnu;
            }
            else if (header == Brand.Camira.ToString())
            {
                imageHeader.sprite = headerCamira;
            }
            else if (header == Brand.Kanji.ToString())
            {
                imageHeader.sprite = headerKanji;
            }
            else
            {
                imageHeader.enabled = false;
                titleHeader.enabled = true;

                if (header == Brand.None.ToString())
                {
                    titleHeader.Key = "common.shop.genericparts";
                }
                else
                {
                    titleHeader.Key = "vcomp.category." + header;
                }
            }

            // Runs even when the image was just disabled.
            imageHeader.SetNativeSize();

            // Each page starts with the full field height and its top position.
            remainingSpace = GetHeight("Items_Field");
            pos = GetPostition("Items_Field");

            // Runs only while lineHeight is still -1, so the three heights are measured once per
            // run and then reused by all pages; each sample object is read for its sizeDelta.y and
            // destroyed.
            if(lineHeight == -1f)
            {
                GameObject Item = GetObject("LineItem", this.transform);
                lineHeight = Item.GetComponent<RectTransform>().sizeDelta.y;
                Destroy(Item);

                GameObject headerWithIcons = GetObject("LineHeaderWithIcons", this.transform);
                headerHeightWithIcons = headerWithIcons.GetComponent<RectTransform>().sizeDelta.y;
                Destroy(headerWithIcons);

                GameObject headerLine = GetObject("LineHeader", this.transform);
                headerHeight = headerLine.GetComponent<RectTransform>().sizeDelta.y;
                Destroy(headerLine);
            }
        }

        /// <summary>
        /// Categories not listed leave the sprite unchanged but still resize it; Booster uses the
        /// supercharger sprite and Body the wing sprite.
        /// </summary>
        private void UpdateCategoryImage(Image image, Shop.Category category)
        {
            switch (category)
            {
                case Shop.Category.Cooling: image.sprite = categoryCooling; break;
                case Shop.Category.Electric: image.sprite = categoryElectric; break;
                case Shop.Category.MotorElectric: image.sprite = categoryMotorElectric; break;
                case Shop.Category.Interior: image.sprite = categoryInterior; break;
                case Shop.Category.Engine: image.sprite = categoryEngine; break;
                case Shop.Category.Brake: image.sprite = categoryBrake; break;
                case Shop.Category.Filter: image.sprite = categoryFilter; break;
                case Shop.Category.Suspension: image.sprite = categorySuspension; break;
                case Shop.Category.Drive: image.sprite = categoryDrive; break;
                case Shop.Category.Swaybar: image.sprite = categorySwaybar; break;
                case Shop.Category.Battery: image.sprite = categoryBattery; break;
                case Shop.Category.Gear: image.sprite = categoryGear; break;
                case Shop.Category.Exhaust: image.sprite = categoryExhaust; break;
                case Shop.Category.Booster: image.sprite = categorySupercharger; break;
                case Shop.Category.Steering: image.sprite = categorySteering; break;
                case Shop.Category.Body: image.sprite = categoryWing; break;
                case Shop.Category.Carburetor: image.sprite = categoryCarburetor; break;
                case Shop.Category.Rim: image.sprite = categoryRim; break;
                case Shop.Category.Tire: image.sprite = categoryTire; break;
                case Shop.Category.Wheel: image.sprite = categoryWheel; break;
            }
            image.SetNativeSize();
        }
    }
}
