/*
 * Builds a paged newspaper screen from the shared Newspaper model held by GM and fills it with
 * ads. Awake creates one page object per entry in pages, then collects car ad slots and parts
 * columns from each page's "AdvSlots" child. OnEnable and ExtreamInit then place ads: car ads go
 * one per fixed slot, and parts ads flow down the columns under category headers. Placeholder rows
 * fill the space that is left. A shared cursor (currentColumn, positionInColumn) carries the flow
 * between FillPartsSection and DisplayAds. Update drives the buy-newspaper cooldown and ad expiry,
 * and UI events from GM trigger purchases, favorites, page turns and rebuilds.
 */
using System.Collections.Generic;
using JALVIVIK.ProChart;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Implements IFocusHandler so FocusManager can ask it for focus and hints, switch its
    /// interaction on and off, and test whether a control belongs to it through the CanvasGroups it
    /// tracks.
    /// </summary>
    public class NewspaperUI : MonoBehaviour, IFocusHandler
    {

        /// <summary>
        /// Each entry in pages picks the layout prefab that Awake instantiates for that page, in
        /// list order.
        /// </summary>
        public enum Layout
        {
            COVER,
            NEWS,
            CARS,
            CARS_PARTS,
            PARTS
        }

        /// <summary>
        /// Prefix joined with an ad's single item entry to load its photo from Resources, with
        /// DLCManager as fallback.
        /// </summary>
        public static string carPhotoPath = "Newspaper/Image/";

        /*
		 * Newspaper UI element and source
		 */
        public GameObject pageParent;
        /// <summary>
        /// Container for the page buttons, moved to buttonXSinglePage on the cover and to
        /// buttonXDoublePage on inner spreads.
        /// </summary>
        public RectTransform buttons;
        /// <summary>
        /// Only entries whose layout prefab is assigned produce a page, so an unassigned prefab
        /// shifts the indices of every page after it.
        /// </summary>
        public List<Layout> pages = new List<Layout>();
        public Button nextButton;
        public Image nextIcon;
        public Button prevButton;
        public Image prevIcon;
        public Text pageNumberLeft;
        public Text pageNumberRight;
        public float buttonXSinglePage = 500;
        public float buttonXDoublePage = 1025;
        private string newspaperPath = "Newspaper/";
        /// <summary>
        /// Seconds after newspaper.lastRefresh during which the buy button stays disabled and shows
        /// a pie chart of progress.
        /// </summary>
        public float newspaperRefreshInterval = 60f;
        /// <summary>
        /// One more expiry is allowed per whole multiple of this value since lastRefresh. With 60
        /// and 150 s elapsed, Floor(2.5) = 2, so ExpireOneItem runs while expiredItems is below 2.
        /// </summary>
        public float adExpireTime = 60f;
        /// <summary>
        /// Deducted from the player's balance on "newspaper_randomize" and shown as currency on the
        /// buy button once the cooldown ends.
        /// </summary>
        public float newspaperPrice = 2;
        /* Ads */
        public GameObject advCar;
        public GameObject advParts;
        public GameObject advCategory;
        /// <summary>
        /// Filler row prefabs, picked by index through placeholderOrder once all ads are placed.
        /// </summary>
        public GameObject[] placeholders;
        /// <summary>
        /// Static, so every instance shares one random sequence and the filler looks the same on
        /// each rebuild. It is filled only when entry 0 is still 0 and there are at least two
        /// placeholders; with a single placeholder every entry stays 0 and always picks it.
        /// </summary>
        private static int[] placeholderOrder = new int[512];
        /* Layouts */
        public GameObject layoutCover;
        public GameObject layoutNews;
        public GameObject layoutCars;
        public GameObject layoutCarsParts;
        public GameObject layoutParts;
        /* UI */
        public bool useLog;
        /// <summary>
        /// A value of 1 means not yet measured. DisplayAds caches the rounded-up height of one text
        /// line here and uses it to count how many lines a title spans.
        /// </summary>
        private float carTitleLineHeight = 1;
        private float partLineHeight = 1;
        /// <summary>
        /// Number of trailing pages left out of navigation, computed in FillPartsSection from the
        /// columns that received nothing.
        /// </summary>
        private int hiddenPages;
        /// <summary>
        /// Page objects in navigation order; ActivePage and FindFocus index into this list.
        /// </summary>
        private List<GameObject> pagesObjects = new List<GameObject>();

        [Header("Hand drawn strikethroughs")]
        public Transform line1;
        public Transform line2;
        public Transform line3;

        /// <summary>
        /// Update checks ad expiry only on frames when Tick returns true.
        /// </summary>
        private VTimer timer = new VTimer(10);
        /// <summary>
        /// Holds the root group plus one group per NewspaperPage. Enable/DisableInteraction toggle
        /// them all, and HasCanvasGroup uses them to decide what this handler owns.
        /// </summary>
        private List<CanvasGroup> canvasGroups = new List<CanvasGroup>();

        [Header("Buy newspaper button")]
        public Button buyNewspaper;
        public Image buyNewspaperIcon;
        public Text buyNewspaperPrice;
        public Text buyNewspaperLabel;
        public Image buyNewspaperProgressBg;
        /// <summary>
        /// During the cooldown its ChartSize grows from 0 toward 360 degrees.
        /// </summary>
        public ProChart.PieChart buyNewspaperProgress;

        private Newspaper newspaper;   // Newspaper
        private List<GameObject> usedCarSlots; // Newspaper slots for used cars ads on pages
        private List<GameObject> newCarSlots;  // Newspaper slots for new cars ads on pages
        /// <summary>
        /// Every child of "AdvSlots" that is not tagged as a car slot, in page order, so parts
        /// overflow from one page's columns into the next.
        /// </summary>
        private List<RectTransform> columns;    // Newspaper slots for parts ads on pages

        // Variables to fill in the available area of newspaper pages with parts ads
        private List<Ad.Category> currentParts;   // Parts categories in the newspaper at the moment
        private int currentColumn;      // Current newspaper column
        /// <summary>
        /// Offset from the top of the current column, applied as a negative local y, and advanced
        /// by the height of each object placed.
        /// </summary>
        private float positionInColumn; // Current vertical position in column

        // Ad ID for focus
        private string selectedAdId;
        /// <summary>
        /// Set before a rebuild so DisplayAds can recognise the fresh object for this ad and hand
        /// focus back to it.
        /// </summary>
        private string previouslySelectedAdId;
        private GameObject focusedAd; // Saves newly added ad. Used for focus set.

        /// <summary>
        /// Kept so DisplayAds can tell by reference which list it was given, and so RefreshCategory
        /// can redraw car ads without fetching them again; partAds holds only the last category
        /// fetched.
        /// </summary>
        private Ad[] usedCarAds;
        private Ad[] newCarAds;
        private Ad[] partAds;
        private string nextIssueIcon;
        [Header("Max items per category")]
        public int cooling = 20;
        public int electric = 20;
        public int interior = 20;
        public int engine = 20;
        public int filter = 20;
        public int suspension = 20;
        public int drive = 15;
        public int swaybar = 20;
        public int brake = 20;
        public int wheel = 6;
        public int gear = 20;
        public int exhaust = 20;
        public int rim = 10;
        public int tire = 25;
        public int body = 4;
        /// <summary>
        /// Single-value data set fed to the pie chart in Awake; the visible fill is then driven
        /// through ChartSize.
        /// </summary>
        private ChartData1D dataSet = new ChartData1D();

        /// <summary>
        /// The getter returns 0 when there is no newspaper. The setter hides the old page, clamps
        /// the new index to the visible range, updates the buttons, shows the new page and lays out
        /// the page numbers.
        /// </summary>
        public int ActivePage
        {
            get
            {
                if (newspaper == null)
                {
                    return 0;
                }

                return newspaper.activePage;
            }
            set
            {
                if (newspaper == null)
                {
                    return;
                }

                // Hidden trailing pages are excluded from navigation: with 8 page objects and 1
                // hidden, valid indices are 0 to 6.
                int numPages = pagesObjects.Count - hiddenPages;

                // The stored index may lie beyond the visible range, so the old page is hidden
                // only when it is inside it.
                if (numPages > newspaper.activePage)
                {
                    pagesObjects[newspaper.activePage].SetActive(false);
                }

                newspaper.activePage = value;

                // Both buttons are re-enabled first, and the edge checks below then dim whichever
                // side is at a limit.
                nextButton.interactable = true;
                nextIcon.color = Color.white;
                prevButton.interactable = true;
                prevIcon.color = Color.white;

                if (newspaper.activePage < 0)
                {
                    newspaper.activePage = 0;
                }

                if (newspaper.activePage == 0)
                {
                    prevButton.interactable = false;
                    prevIcon.color = new Color(1f, 1f, 1f, 0.3f);
                }

                // Upper clamp; it comes after the cover check so an index past the end still ends
                // up on the last page.
                if (newspaper.activePage > numPages - 1)
                {
                    newspaper.activePage = numPages - 1;
                }

                if (newspaper.activePage == numPages - 1)
                {
                    nextButton.interactable = false;
                    nextIcon.color = new Color(1f, 1f, 1f, 0.3f);
                }

                if (numPages > newspaper.activePage)
                {
                    pagesObjects[newspaper.activePage].SetActive(true);
                }

                if (newspaper.activePage == 0)
                {
                    // The cover is a single page, so the buttons move inward and no page numbers
                    // are shown.
                    buttons.anchoredPosition = new Vector2(buttonXSinglePage, 0);
                    pageNumberLeft.gameObject.SetActive(false);
                    pageNumberRight.gameObject.SetActive(false);
                }
                else
                {
                    buttons.anchoredPosition = new Vector2(buttonXDoublePage, 0);
                    // Each later index is a two-page spread: index 2 shows "4" on the left and "5"
                    // on the right.
                    int pageNumber = newspaper.activePage * 2;
                    pageNumberLeft.text = string.Format("{0}", pageNumber);
                    pageNumberRight.text = string.Format("{0}", pageNumber + 1);
                    pageNumberLeft.gameObject.SetActive(true);
                    pageNumberRight.gameObject.SetActive(true);
                }

                // Focus is searched again so it moves to a control on the newly shown page.
                FocusManager.Instance.FindFocus();
            }
        }

        void Awake()
        {
            // The root group is the first entry, ahead of the per-page groups added below.
            CanvasGroup cg = gameObject.GetComponent<CanvasGroup>();
            canvasGroups.Add(cg);

            newspaper = GM.Instance.Newspaper;

            if (buyNewspaperProgress != null)
            {
                // Gives the chart one value so it has something to draw; the fill shown later
                // comes from ChartSize in UpdateBuyButton.
                dataSet[0] = 50f;
                buyNewspaperProgress.SetValues(ref dataSet);
                buyNewspaperProgress.SetColor(0, Color.white);
            }

            UpdateBuyButton();

            // Runs once per process in practice, because placeholderOrder is static and keeps its
            // values after the first fill.
            if (placeholderOrder[0] == 0 && placeholders.Length > 1)
            {
                for (int i = 0; i < placeholderOrder.Length; i++)
                {
                    placeholderOrder[i] = Random.Range(0, placeholders.Length);
                }
            }

            foreach (Layout layout in pages)
            {
                GameObject layoutObj = null;
                switch (layout)
                {
                    case Layout.COVER:
                        layoutObj = layoutCover;
                        break;
                    case Layout.NEWS:
                        layoutObj = layoutNews;
                        break;
                    case Layout.CARS:
                        layoutObj = layoutCars;
                        break;
                    case Layout.CARS_PARTS:
                        layoutObj = layoutCarsParts;
                        break;
                    case Layout.PARTS:
                        layoutObj = layoutParts;
                        break;
                }

                if (layoutObj != null)
                {
                    // Pages are created hidden; ActivePage later shows only the current one.
                    GameObject page = Instantiate(layoutObj, Vector3.zero, Quaternion.identity);
                    page.transform.SetParent(pageParent.transform, false);
                    // Copies the prefab name so the instance does not carry Unity's "(Clone)"
                    // suffix.
                    page.name = layoutObj.name;

                    page.SetActive(false);

                    NewspaperPage p = page.GetComponent<NewspaperPage>();
                    if (p != null)
                    {
                        // A separate group per page lets FocusManager treat each page's controls
                        // as belonging to this handler.
                        p.canvasGroup = page.AddComponent<CanvasGroup>();
                        canvasGroups.Add(p.canvasGroup);
                    }

                    pagesObjects.Add(page);
                }
            }

            usedCarSlots = new List<GameObject>();
            newCarSlots = new List<GameObject>();
            columns = new List<RectTransform>();

            // Pages without an "AdvSlots" child add no slots. Tagged children become car slots,
            // and any other child with a RectTransform becomes a parts column.
            foreach (GameObject p in pagesObjects)
            {
                Transform slot = p.transform.Find("AdvSlots");
                if (slot == null)
                {
                    continue;
                }

                foreach (Transform child in slot)
                {
                    if (child.tag == "usedCarSlot")
                    {
                        usedCarSlots.Add(child.gameObject);
                        continue;
                    }

                    if (child.tag == "newCarSlot")
                    {
                        newCarSlots.Add(child.gameObject);
                        continue;
                    }

                    RectTransform rectTransform = child.gameObject.GetComponent<RectTransform>();
                    if (rectTransform != null)
                    {
                        columns.Add(rectTransform);
                    }
                }
            }
        }

        private void OnEnable()
        {
            // Subscriptions here are matched one for one in OnDisable.
            GM.OnUIEvent += ProcessUIEvent;
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);

            // Ads are placed each time the screen is enabled, after Awake has built the slot and
            // column lists this depends on.
            ExtreamInit();

            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

            // Re-applies the stored page through the setter so visibility, buttons and page
            // numbers match it.
            ActivePage = newspaper != null ? newspaper.activePage : 0;
        }

        private void OnDisable()
        {
            // Mirrors OnEnable so a hidden newspaper no longer reacts to UI events or the menu
            // button.
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.RemoveHints();
        }

        private void Update()
        {
            // Runs every frame so the cooldown pie advances smoothly.
            UpdateBuyButton();

            // Expires at most one item per check, so a long absence catches up one item per timer
            // tick instead of all at once.
            if (newspaper != null && timer.Tick() && (int)Mathf.Floor((Time.time - newspaper.lastRefresh) / adExpireTime) > newspaper.expiredItems)
            {
                newspaper.ExpireOneItem();
            }

            // Hints show only while this handler's layer is the active one in FocusManager.
            if (FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
            {
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight,
                    Hint.Orientation.Horizontal, HintID.Newspaper,
                    new Hint("common.hint.close", "UICancel"),
                    new Hint("common.hint.prev_next", "UIPageNext", "UIPagePrev"),
                    new Hint("common.hint.buy_newspaper", "UISubmitSecondary"),
                    new Hint("common.hint.select", "UISubmit"));
            }
        }

        private void ExtreamInit()
        {
            if (newspaper == null)
            {
                return;
            }

            if (usedCarSlots != null)
            {
                // Asks for exactly as many car ads as there are slots, which DisplayAds then fills
                // in order.
                usedCarAds = newspaper.GetAds(Ad.Category.Usedcar, usedCarSlots.Count);
                DisplayAds(usedCarAds);
            }

            if (newCarSlots != null)
            {
                newCarAds = newspaper.GetAds(Ad.Category.Newcar, newCarSlots.Count);
                DisplayAds(newCarAds);
            }

            currentParts = new List<Ad.Category>();
            // Casting indices 0 to count-1 relies on the enum values running contiguously from 0.
            // Every category ordered after Parts is treated as a parts category, in enum order.
            int numNames = System.Enum.GetNames(typeof(Ad.Category)).Length;
            for (int i = 0; i < numNames; i++)
            {
                Ad.Category category = (Ad.Category)i;
                if (category > Ad.Category.Parts)
                {
                    currentParts.Add(category);
                }
            }

            // Places parts headers, parts ads and filler rows, and also sets hiddenPages.
            FillPartsSection();

            for (int i = 0; i < pagesObjects.Count; i++)
            {
                NewspaperPage page = pagesObjects[i].GetComponent<NewspaperPage>();
                if (page != null)
                {
                    // Lets each page refresh its own content after the ads are in place.
                    page.UpdateUI();
                }
            }

            // D2 pads to two digits: nextIssue 4 gives "btn_newspaper_new_05".
            UpdateBuyButtonSprite(string.Format("btn_newspaper_new_{0:D2}", newspaper.nextIssue + 1));
        }

        /// <summary>
        /// Requires every parts category to have an entry in categoryMax; a category after Parts
        /// with no entry makes the indexer throw KeyNotFoundException.
        /// </summary>
        private void FillPartsSection()
        {
            Dictionary<Ad.Category, int> categoryMax = new Dictionary<Ad.Category, int>();
            categoryMax[Ad.Category.Cooling] = cooling;
            categoryMax[Ad.Category.Electric] = electric;
            categoryMax[Ad.Category.Interior] = interior;
            categoryMax[Ad.Category.Engine] = engine;
            categoryMax[Ad.Category.Filter] = filter;
            categoryMax[Ad.Category.Suspension] = suspension;
            categoryMax[Ad.Category.Drive] = drive;
            categoryMax[Ad.Category.Swaybar] = swaybar;
            categoryMax[Ad.Category.Brake] = brake;
            categoryMax[Ad.Category.Wheel] = wheel;
            categoryMax[Ad.Category.Gear] = gear;
            categoryMax[Ad.Category.Exhaust] = exhaust;
            categoryMax[Ad.Category.Rim] = rim;
            categoryMax[Ad.Category.Tire] = tire;
            categoryMax[Ad.Category.Body] = body;

            // Resets the shared cursor, so the parts section always starts at the top of the first
            // column.
            currentColumn = 0;
            positionInColumn = 0f;

            foreach (Ad.Category category in currentParts)
            {
                // partAds is overwritten per category, which is why DisplayAds takes the array as
                // an argument.
                partAds = newspaper.GetAds(category, categoryMax[category]);

                GameObject catObj = Instantiate(advCategory, Vector3.zero, Quaternion.identity);
                AdvPartsCategory catTemplate = catObj.GetComponent<AdvPartsCategory>();
                if (catTemplate.categoryName != null)
                {
                    catTemplate.categoryName.text = $"common.newspaper.category.{category.ToString()}".i18n();
                }
                catObj.transform.localScale = Vector3.one;

                // A header that would overflow moves to the next column: with a column 1000 high,
                // position 960 and a header 50 high, 1010 > 1000, so it goes to a new column.
                if (catObj.GetComponent<RectTransform>().rect.height + positionInColumn > columns[currentColumn].GetComponent<RectTransform>().rect.height)
                {
                    // On the last column, all remaining categories are skipped and the loop falls
                    // through to the filler rows.
                    if (currentColumn >= columns.Count - 1)
                        break;
                    currentColumn++;
                    positionInColumn = 0;
                }

                catObj.transform.SetParent(columns[currentColumn].transform);
                catObj.transform.localPosition = new Vector3(0f, -positionInColumn, 0f);
                catObj.transform.localScale = Vector3.one;
                catObj.SetActive(true);

                // The header's height pushes the cursor down so this category's ads start below
                // it.
                positionInColumn += catObj.GetComponent<RectTransform>().rect.height;

                // Parts ads continue from the same cursor and may move it to later columns.
                DisplayAds(partAds, true);
            }

            // Columns after the current one receive nothing. Dividing by 6 treats each group of
            // six empty columns as one page to hide: 20 columns with the cursor on column 7 leave
            // 12, so 2 pages are hidden.
            int remainRows = columns.Count - (currentColumn + 1);
            hiddenPages = remainRows / 6;

            // Filler rows are added in the stored random order until space runs out or all 512
            // entries are used.
            foreach (int index in placeholderOrder)
            {
                GameObject rowObj = Instantiate(placeholders[index], Vector3.zero, Quaternion.identity);
                Image rowImg = rowObj.GetComponent<Image>();
                rowImg.rectTransform.localScale = Vector3.one;

                if (rowImg.rectTransform.rect.height + positionInColumn > columns[currentColumn].rect.height)
                {
                    if (currentColumn < columns.Count - 1)
                    {
                        currentColumn++;
                        positionInColumn = 0;
                    }
                    else
                    {
                        // The row that does not fit on the last column is discarded, and placement
                        // stops there.
                        Destroy(rowObj);
                        return;
                    }
                }

                rowObj.transform.SetParent(columns[currentColumn].transform);
                rowObj.transform.localPosition = new Vector3(0f, -positionInColumn, 0f);
                rowObj.transform.localScale = Vector3.one;
                rowObj.SetActive(true);

                positionInColumn += rowImg.rectTransform.rect.height;
            }
        }

        /// <summary>
        /// Places each non-null ad as a new object. Car ads go into the slot lists chosen by which
        /// array was passed; parts ads (part true) are flowed down the columns using the shared
        /// cursor.
        /// </summary>
        private void DisplayAds(Ad[] list, bool part = false)
        {
            List<GameObject> slots = new List<GameObject>();
            int count = 0;

            foreach (Ad ad in list)
            {
                if (ad == null)
                {
                    continue;
                }

                // Marks the ad as shown in the newspaper, including ads later dropped for lack of
                // column space.
                ad.inNewspaper = true;

                GameObject adObj = Instantiate(part ? advParts : advCar, Vector3.zero, Quaternion.identity);
                if (adObj == null)
                    break;
                adObj.name = part ? advParts.name : advCar.name;

                AdvertTemplate adTemplate = adObj.GetComponent<AdvertTemplate>();
                if (adTemplate == null)
                    break;

                // Comparison is by reference, so only the exact cached arrays select the car slots
                // and the Car type; any other array is treated as parts.
                if (list == usedCarAds)
                {
                    slots = usedCarSlots;
                    adTemplate.Type = AdvertTemplate.AdType.Car;
                }
                else if (list == newCarAds)
                {
                    slots = newCarSlots;
                    adTemplate.Type = AdvertTemplate.AdType.Car;
                }
                else
                {
                    adTemplate.Type = AdvertTemplate.AdType.Part;
                }

                adTemplate.id = ad.id;

                float lineHeight = 1;

                string title = ad.Title.unescape();
                if (adTemplate.carName != null)
                {
                    // The measurement happens once: a one-word "Line" is rendered and its
                    // preferred height cached for all later ads.
                    if (carTitleLineHeight == 1f)
                    {
                        adTemplate.carName.text = "Line";
                        carTitleLineHeight = Mathf.Ceil(adTemplate.carName.preferredHeight);
                    }

                    lineHeight = carTitleLineHeight;
                    // Capitalises only the first character of the title and leaves the rest
                    // unchanged.
                    adTemplate.carName.text = char.ToUpper(title[0]) + title.Substring(1);
                }

                if (adTemplate.description != null)
                {
                    if (partLineHeight == 1f)
                    {
                        adTemplate.description.text = "Line";
                        partLineHeight = Mathf.Ceil(adTemplate.description.preferredHeight);
                    }

                    lineHeight = partLineHeight;
                    adTemplate.description.text = char.ToUpper(title[0]) + title.Substring(1);
                }

                // The height of the title as laid out, used for the highlight, the strikethrough
                // choice and, for parts, the space taken in the column.
                float titleHeight = Mathf.Ceil(adTemplate.Type == AdvertTemplate.AdType.Part ? adTemplate.description.preferredHeight : adTemplate.carName.preferredHeight);
                adTemplate.SetHighlightHeight(titleHeight);

                if (adTemplate.price != null)
                {
                    if (ad.status == Ad.Status.Sold || ad.status == Ad.Status.Expired)
                    {
                        // Line count from height: a title 48 high with a line height of 24 gives
                        // 2, so a drawing from line2 is used.
                        int specLines = Mathf.RoundToInt(titleHeight / lineHeight);

                        // -1 means no drawing has been chosen yet. The choice is saved on the ad
                        // so each rebuild reuses the same strikethrough.
                        if (ad.strikethrough == -1)
                        {
                            if (specLines == 1)
                            {
                                ad.strikethrough = Random.Range(0, line1.childCount);
                            }
                            else if (specLines == 2)
                            {
                                ad.strikethrough = Random.Range(0, line2.childCount);
                            }
                            else
                            {
                                ad.strikethrough = Random.Range(0, line3.childCount);
                            }
                        }

                        Transform strikethrough;

                        if (specLines == 1)
                        {
                            strikethrough = line1.GetChild(ad.strikethrough);
                        }
                        else if (specLines == 2)
                        {
                            strikethrough = line2.GetChild(ad.strikethrough);
                        }
                        else
                        {
                            strikethrough = line3.GetChild(ad.strikethrough);
                        }

                        GameObject line = Instantiate(strikethrough.gameObject);
                        // Parts strike through the description. A single-line car title gets its
                        // line raised to an anchored y of 16 on the name text.
                        if (list == partAds)
                        {
                            line.transform.SetParent(adTemplate.description.transform, false);
                        }
                        else
                        {
                            line.transform.SetParent(adTemplate.carName.transform, false);

                            if (specLines == 1)
                            {
                                RectTransform lineRT = line.GetComponent<RectTransform>();
                                if (lineRT != null)
                                {
                                    lineRT.anchoredPosition = new Vector2(0, 16);
                                }
                            }
                        }
                    }

                    adTemplate.price.text = I18n.Currency(ad.price);
                }
                adTemplate.favorite.enabled = ad.favorite;

                // Only ads with exactly one item get a photo; a sprite that cannot be loaded
                // leaves the template's existing image.
                if (adTemplate.Type == AdvertTemplate.AdType.Car
                    && ad.items.Length == 1)
                {
                    string photoPath = carPhotoPath + ad.items[0];
                    Sprite spriteObj = Resources.Load<Sprite>(photoPath);
                    if (spriteObj == null)
                    {
                        spriteObj = DLCManager.Instance.LoadSprite(photoPath);
                    }
                    if (adTemplate.carPhoto != null && spriteObj != null)
                    {
                        adTemplate.carPhoto.sprite = spriteObj;
                    }
                }
                

                if (part)
                {
                    // Keeps an 80-unit margin at the column bottom. With a column 900 high,
                    // position 800, title 20 and separator 10, 830 > 820, so the ad moves on,
                    // after the column's UpdateAds (if any) runs FixPositions.
                    if (titleHeight + Mathf.Abs(adTemplate.separator.rectTransform.anchoredPosition.y) + positionInColumn > columns[currentColumn].rect.height - 80)
                    {
                        if (currentColumn < columns.Count - 1)
                        {
                            UpdateAds fixer = columns[currentColumn].GetComponent<UpdateAds>();
                            if (fixer != null)
                            {
                                fixer.FixPositions();
                            }
                            currentColumn++;
                            positionInColumn = 0;
                        }
                        else
                        {
                            // With no column left, this ad is discarded and the rest of this list
                            // is not placed.
                            Destroy(adObj);
                            return;
                        }
                    }

                    adObj.transform.SetParent(columns[currentColumn].transform);
                    adObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -positionInColumn);

                    // Advance equals title height plus separator offset plus 2, rounded up: 20 +
                    // 10 + 2 gives 32.
                    positionInColumn += Mathf.Ceil(titleHeight + Mathf.Abs(adTemplate.separator.rectTransform.anchoredPosition.y) + 2f);
                }
                else
                {
                    // Ads are matched to slots by count, which counts only ads actually placed, so
                    // null entries leave no gaps.
                    adObj.transform.SetParent(slots[count].transform);
                    adObj.transform.localPosition = Vector3.zero;
                }

                adObj.transform.localScale = Vector3.one;
                adObj.SetActive(true);

                if (previouslySelectedAdId != null)
                {
                    // When the ad that was focused before a rebuild is found again, its new object
                    // is stored and a "focus_ad" event is raised, which ProcessUIEvent handles by
                    // focusing it.
                    if (ad.id == previouslySelectedAdId)
                    {
                        previouslySelectedAdId = null;
                        focusedAd = adObj;
                        
                        GM.Instance.Event(GameEventType.UI, "focus_ad", "", 0.1f);
                    }
                }

                count++;
            }
        }

        /// <summary>
        /// Stores the id even for sold or expired ads so later dialog answers refer to it. Sold and
        /// expired ads only get a fail sound and a message; others open the car or parts dialog.
        /// </summary>
        public void SelectItem(string id)
        {
            Ad ad = GM.Instance.Newspaper.Get(id);
            if (ad != null)
            {
                GM.Instance.DialogClear();
                selectedAdId = id;

                if (ad.status == Ad.Status.Sold)
                {
                    AudioManager.Instance.PlaySound("sfx.ui.fail");
                    GM.Instance.Dialog("drivers.charlie.name".i18n(), "item_soldout", true);
                    return;
                }

                if (ad.status == Ad.Status.ExpiredHidden || ad.status == Ad.Status.Expired)
                {
                    // Turning ExpiredHidden into Expired makes DisplayAds strike the ad through on
                    // the next rebuild.
                    ad.status = Ad.Status.Expired;
                    AudioManager.Instance.PlaySound("sfx.ui.fail");
                    GM.Instance.Dialog("drivers.seller.name".i18n(), "item_expired", true);
                    return;
                }

                AudioManager.Instance.PlaySound("sfx.ui.onClick");

                // The selection event is raised before the dialog window opens.
                GM.Instance.Event(GameEventType.UI, "newspaper_selected_item", id);

                if (ad.category == Ad.Category.Newcar || ad.category == Ad.Category.Usedcar)
                {
                    NewspaperCarDialog adDialog = GM.Instance.ShowWindow("Dialog_Newspaper_Car", false)
                        .GetComponent<NewspaperCarDialog>();
                    if (adDialog != null)
                    {
                        adDialog.SetAd("drivers.seller.name".i18n(), ad);
                    }
                }
                else
                {
                    NewspaperPartsDialog adDialog = GM.Instance.ShowWindow("Dialog_Newspaper_Parts", false)
                        .GetComponent<NewspaperPartsDialog>();
                    if (adDialog != null)
                    {
                        adDialog.SetAd("drivers.seller.name".i18n(), ad);
                    }
                }
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "focus_ad":
                    // focusedAd is cleared after use, so each stored object is focused only once.
                    if (focusedAd != null)
                    {
                        FocusManager.Instance.SetFocus(focusedAd);
                        focusedAd = null;
                    }
                    break;
                case "answer_buy_ad":
                    if (selectedAdId != null)
                    {
                        // Buys the stored selection; the refresh comes through the
                        // "newspaper_ad_bought" event.
                        GM.Instance.Newspaper.BuyItem(selectedAdId);
                    }
                    break;
                case "answer_reject_ad":
                    AudioManager.Instance.PlaySound("sfx.ui.onClick");
                    selectedAdId = null;
                    break;
                case "answer_favorite":
                    Ad ad1 = GM.Instance.Newspaper.Get(selectedAdId);
                    if (ad1 != null)
                    {
                        // Rebuilding destroys the focused object, so the id is stored and focus is
                        // put back by DisplayAds rather than searched for again.
                        previouslySelectedAdId = ad1.id;
                        ad1.favorite = !ad1.favorite;
                        RefreshCategory(ad1.category, false);
                    }
                    break;
                case "answer_refresh":
                    Ad ad2 = GM.Instance.Newspaper.Get(selectedAdId);
                    if (ad2 != null)
                    {
                        RefreshCategory(ad2.category);
                    }
                    break;

                case "newspaper_ad_bought":
                case "car_ad_dialog_closed":
                case "part_ad_dialog_closed":
                    // Here data carries the ad id; the ad's category is rebuilt and focus goes
                    // back to the same ad.
                    Ad ad = GM.Instance.Newspaper.Get(data);
                    if (ad != null)
                    {
                        previouslySelectedAdId = ad.id;
                        RefreshCategory(ad.category, false);
                    }
                    break;

                case "newspaper_next_page":
                    ActivePage++;
                    break;
                case "newspaper_prev_page":
                    ActivePage--;
                    break;
                case "refresh_newspapercategory":
                    // Enum.Parse throws unless data is exactly one of the category names.
                    RefreshCategory((Ad.Category)System.Enum.Parse(typeof(Ad.Category), data));
                    break;
                case "newspaper_randomize":
                    // Charges only when the balance covers the price; otherwise only the fail
                    // sound plays.
                    if (GM.Instance.Player.Balance >= newspaperPrice)
                    {
                        GM.Instance.Player.Balance -= newspaperPrice;
                        ActivePage = 0;

                        GM.Instance.Newspaper.Randomize();

                        // Old ad objects are removed before ExtreamInit places the new set, so the
                        // two sets never sit in the same slots together.
                        DeleteAllAds();
                        ExtreamInit();

                        FocusManager.Instance.FindFocus();
                    }
                    else
                    {
                        AudioManager.Instance.PlaySound("sfx.ui.fail");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Car categories redraw the cached arrays without fetching new ads. Any other category
        /// rebuilds the whole parts section, which fetches every parts category again and
        /// recomputes hiddenPages.
        /// </summary>
        private void RefreshCategory(Ad.Category category, bool serachFocus = true)
        {
            switch (category)
            {
                case Ad.Category.Usedcar:
                    DeleteAds(Ad.Category.Usedcar);
                    DisplayAds(usedCarAds);
                    break;

                case Ad.Category.Newcar:
                    DeleteAds(Ad.Category.Newcar);
                    DisplayAds(newCarAds);
                    break;

                default:
                    DeleteAds(Ad.Category.Parts);
                    FillPartsSection();
                    break;
            }

            if (serachFocus)
            {
                FocusManager.Instance.FindFocus();
            }
        }

        private void DeleteAllAds()
        {
            DeleteAds(Ad.Category.Newcar);
            DeleteAds(Ad.Category.Usedcar);
            DeleteAds(Ad.Category.Parts);
        }

        /// <summary>
        /// Removes every child of the chosen slots or columns. For Parts this also removes headers
        /// and filler rows.
        /// </summary>
        private void DeleteAds(Ad.Category category)
        {
            switch (category)
            {
                case Ad.Category.Newcar:
                    foreach (GameObject slot in newCarSlots)
                    {
                        foreach (Transform child in slot.transform)
                        {
                            child.gameObject.SetActive(false);
                            // Destroy takes effect only at the end of the frame, so deactivating
                            // first hides the object at once and keeps it out of focus searches in
                            // the meantime.
                            Destroy(child.gameObject);
                        }
                    }
                    break;

                case Ad.Category.Usedcar:
                    foreach (GameObject slot in usedCarSlots)
                    {
                        foreach (Transform child in slot.transform)
                        {
                            child.gameObject.SetActive(false);
                            Destroy(child.gameObject);
                        }
                    }
                    break;

                case Ad.Category.Parts:
                    for (int c = 0; c < columns.Count; c++)
                    {
                        foreach (Transform child in columns[c].transform)
                        {
                            child.gameObject.SetActive(false);
                            Destroy(child.gameObject);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns early unless all button parts and the newspaper are present. The colour and
        /// visibility changes are made only when the interactable state flips, while the pie size
        /// updates every frame of the cooldown.
        /// </summary>
        private void UpdateBuyButton()
        {
            if (newspaper == null
                || buyNewspaper == null
                || buyNewspaperPrice == null
                || buyNewspaperProgressBg == null
                || buyNewspaperProgress == null
                || buyNewspaperLabel == null)
            {
                return;
            }

            if (newspaper.lastRefresh + newspaperRefreshInterval > Time.time)
            {
                if (buyNewspaper.interactable)
                {
                    buyNewspaper.interactable = false;
                    Color disableColor = new Color(1f, 1f, 1f, 0.5f);
                    buyNewspaperIcon.color = disableColor;
                    buyNewspaperLabel.color = disableColor;
                    buyNewspaperPrice.gameObject.SetActive(false);
                    buyNewspaperProgressBg.gameObject.SetActive(true);
                    buyNewspaperProgress.gameObject.SetActive(true);
                }

                // Elapsed share of the cooldown in degrees: with an interval of 60 and 15 s
                // elapsed, ChartSize is 90.
                buyNewspaperProgress.ChartSize = ((Time.time - newspaper.lastRefresh) / newspaperRefreshInterval) * 360f;
            }
            else
            {
                if (buyNewspaper.interactable == false)
                {
                    buyNewspaper.interactable = true;
                    buyNewspaperIcon.color = Color.white;
                    buyNewspaperLabel.color = Color.white;
                    // The price text is refreshed each time the cooldown ends.
                    buyNewspaperPrice.text = I18n.Currency(newspaperPrice);
                    buyNewspaperPrice.gameObject.SetActive(true);
                    buyNewspaperProgressBg.gameObject.SetActive(false);
                    buyNewspaperProgress.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Loads from the "Newspaper/" resource folder and keeps the current sprite when no sprite
        /// of that name exists.
        /// </summary>
        private void UpdateBuyButtonSprite(string iconName)
        {
            Sprite icon = Resources.Load<Sprite>(string.Format("{0}{1}", newspaperPath, iconName));
            if (icon != null)
            {
                buyNewspaperIcon.sprite = icon;
            }
        }

        /// <summary>
        /// Registered in OnEnable so the menu button closes this screen through a UI "Hide" event.
        /// </summary>
        void OnMenuButtonDown()
        {
            GM.Instance.Event(GameEventType.UI, "Hide", "Newspaper");
        }

        /// <summary>
        /// Delegates to the NewspaperPage on the active page. It fails when the index is out of
        /// range, the page has no NewspaperPage, or the page finds nothing to focus.
        /// </summary>
        public FindFocusResult FindFocus(bool force)
        {
            if (pagesObjects == null
                || newspaper == null
                || newspaper.activePage >= pagesObjects.Count)
            {
                return FindFocusResult.FAIL;
            }

            NewspaperPage page = pagesObjects[newspaper.activePage].GetComponent<NewspaperPage>();
            if (page == null || (page != null && !page.FindFocus()))
            {
                return FindFocusResult.FAIL;
            }

            return FindFocusResult.SUCCESS;
        }

        /// <summary>
        /// Applies to the root group and every page group alike.
        /// </summary>
        public void EnableInteraction()
        {
            foreach (CanvasGroup cg in canvasGroups)
            {
                cg.interactable = true;
            }
        }

        public void DisableInteraction()
        {
            foreach (CanvasGroup cg in canvasGroups)
            {
                cg.interactable = false;
            }
        }

        /// <summary>
        /// A button belongs to this handler when its nearest parent CanvasGroup is one of the
        /// tracked groups.
        /// </summary>
        public bool HasButton(Button button)
        {
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
        }

        /// <summary>
        /// Compares by reference against the root group and the per-page groups collected in Awake.
        /// </summary>
        public bool HasCanvasGroup(CanvasGroup cg)
        {
            foreach (CanvasGroup c in canvasGroups)
            {
                if (c == cg)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives FocusManager this component's transform.
        /// </summary>
        public Transform GetTransform()
        {
            return transform;
        }
    }
}
