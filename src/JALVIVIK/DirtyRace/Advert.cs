/*
 * Components for clickable entries on a newspaper advert page. AdvertTemplate shows a car or part
 * advert, and assigning its Type logs a warning for each UI reference that kind of advert needs
 * but lacks. On selection it records the current focus, then hands its id to the NewspaperUI found
 * above it in Awake. AdvParts is the part-only version: it checks its references in Awake and
 * forwards its id the same way. AdvPartsCategory only checks that a category label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class AdvertTemplate : MonoBehaviour
    {
        public enum AdType { Car, Part }

        /// <summary>
        /// Defaults to Car, the first enum value, without the setter's checks, so missing
        /// references are only reported once Type is assigned.
        /// </summary>
        private AdType type;

        public string id;
        NewspaperUI newUI;

        public AdType Type
        {
            get
            {
                return type;
            }

            // The checks only log warnings; the value is stored either way, and none of the checks
            // touch description, price, favorite or highlight.
            set
            {
                type = value;
                if (type == AdType.Car)
                {
                    if (carPhoto == null)
                    {
                        Debug.LogWarning("Car Advert should have carPhoto");
                    }

                    if (carName == null)
                    {
                        Debug.LogWarning("Car Advert should have carName");
                    }

                    if (imgText == null)
                    {
                        Debug.LogWarning("Car Advert should have imgText");
                    }
                }

                if (type == AdType.Part)
                {
                    if (separator == null)
                    {
                        Debug.LogWarning("Part Advert should have a separator");
                    }
                }
            }
        }

        public Text imgText;
        public Image carPhoto;
        public Text carName;
        public Text description;
        public Text price;
        public Image separator;
        public Image favorite;
        public Image highlight;

        void Awake()
        {
            newUI = GetComponentInParent<NewspaperUI>();
        }

        /// <summary>
        /// The focused item is saved as the last focus even when no NewspaperUI was found in Awake,
        /// in which case nothing else happens.
        /// </summary>
        public void SelectItem()
        {
            FocusManager.Instance.SetLastFocus(FocusManager.Instance.GetFocusedItem());
            if (newUI != null)
            {
                newUI.SelectItem(id);
            }
        }

        /// <summary>
        /// Only part adverts resize their highlight, and only when highlight, description and price
        /// are all set: the width is the description width plus 15, and the height is the given
        /// height plus the price height plus 3. For example, description width 200, height 40 and
        /// price height 20 give 215 by 63.
        /// </summary>
        public void SetHighlightHeight(float height)
        {
            if (type == AdType.Car)
            {
                return;
            }

            if (highlight != null && description != null && price != null)
            {
                highlight.rectTransform.sizeDelta = new Vector2(description.rectTransform.rect.width + 15, height + price.rectTransform.rect.height + 3);
            }
        }
    }

    public class AdvParts : MonoBehaviour
    {
        public string id;

        NewspaperUI newUI;

        public Text description;
        public Text price;
        public Image separator;

        void Awake()
        {
            if (description == null)
            {
                Debug.LogWarning("Advert Template should have a description");
            }

            if (price == null)
            {
                Debug.LogWarning("Advert Template should have a price");
            }

            if (separator == null)
            {
                Debug.LogWarning("Advert Template should have a separator");
            }

            // GetComponentInParent also checks this object itself before walking up the hierarchy;
            // a null result leaves SelectItem doing nothing.
            newUI = GetComponentInParent<NewspaperUI>();
            if (newUI == null)
            {
                Debug.LogWarning("Advert Template should be under a NewspaperUI");
            }
        }

        public void SelectItem()
        {
            if (newUI != null)
            {
                newUI.SelectItem(id);
            }
        }
    }

    public class AdvPartsCategory : MonoBehaviour
    {
        public Text categoryName;

        void Awake()
        {
            if (categoryName == null)
            {
                Debug.LogWarning("Advert parts category should have a name");
            }
        }
    }
}
