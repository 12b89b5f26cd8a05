/*
 * Runs the shop's cart panel: UI events raised through GM add or remove products by ID, and each
 * change rebuilds the rows from a template and recomputes total price, mass and space. Those
 * totals are checked against the player's balance and the remaining cargo room, taken from the car
 * body when driving and from a cargo component on the avatar when on foot. Buy reuses the totals
 * from the latest rebuild, creates each bought part, stores it in that cargo and charges the
 * player. Init must supply the ShopProperties before items are priced or hints shown, and the
 * focus manager drives focus through the IFocusHandler methods.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
namespace JALVIVIK.DirtyRace
{
    public class ShoppingCart : MonoBehaviour, IFocusHandler
    {
        /// <summary>
        /// Its height is resized after each rebuild to fit the rows.
        /// </summary>
        public Transform parentContainter;
        /// <summary>
        /// Replaced by a fresh container on every RefreshUI, so references to the old one held
        /// elsewhere point to a destroyed object.
        /// </summary>
        public Transform itemsContainer;
        /// <summary>
        /// Holder of children that GetObject clones by name; it is kept inactive.
        /// </summary>
        public Transform templates;
        public Text balance;
        public Text capacity;
        public Text totalText;
        public Text totalWeightText;
        /// <summary>
        /// Vertical distance between cart rows, in UI units.
        /// </summary>
        public float rowHeight = 66;
        /// <summary>
        /// One entry per distinct product; adding the same product again raises that entry's count
        /// instead of adding a row.
        /// </summary>
        List<ShoppingCartItem> cart = new List<ShoppingCartItem>();
        /// <summary>
        /// Index of the focused cart row, or -1 when no row has focus.
        /// </summary>
        int _selectedIndex = -1;
        CanvasGroup canvasGroup;
        string sellerName;
        ShopProperties shopProperties;
        /// <summary>
        /// Totals of the current cart, rewritten by each RefreshUI and read by Buy.
        /// </summary>
        float totalPrice;
        float totalWeight;
        float totalSpace;

        Driver player;
        JALVIVIK.Vehicle.CarLogic car;
        JALVIVIK.Vehicle.Body body;
        JALVIVIK.Vehicle.Cargo pCargo;
        /// <summary>
        /// Remaining room, meaning capacity minus what the cargo already holds, recomputed in
        /// RefreshUI and checked in Buy.
        /// </summary>
        float massCapacity;
        float spaceCapacity;
        UnityEngine.UI.Outline weightOutline, priceOutline;
        /// <summary>
        /// Totals that fit are tinted green and totals that don't are tinted red; the outlines
        /// reuse the hue at 25% alpha.
        /// </summary>
        readonly Color greenColor = new Color(0.250980406f, 0.988235354f, 0.560784399f, 1f);
        readonly Color redColor = new Color(0.988235354f, 0.250980406f, 0.250980406f, 1f);

        int selectedIndex
        {
            get
            {
                return _selectedIndex;
            }

            set
            {

                _selectedIndex = value;
            }
        }

        void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            FocusManager.Instance.RemoveHints();
            // Templates stay hidden; only the clones made by GetObject are shown.
            templates.gameObject.SetActive(false);

            // While driving, cargo goes to the car's root body; on foot, a cargo component found
            // under the avatar is used instead.
            player = GM.Instance.Player;
            if (player != null)
            {
                car = player.car;
                if (car != null)
                {
                    body = (JALVIVIK.Vehicle.Body)car.Get("Body", "Root");
                }
                else
                {
                    body = null;
                    pCargo = (JALVIVIK.Vehicle.Cargo)JALVIVIK.Vehicle.VFactory.FindComponentDown("Cargo", player.Avatar.transform);
                    // With neither a car nor avatar cargo, the panel is left without event
                    // subscription, refresh or focus registration.
                    if (pCargo == null)
                    {
                        return;
                    }
                }
            }

            if (totalText != null)
            {
                priceOutline = totalText.GetComponent<UnityEngine.UI.Outline>();
            }
            if (totalWeightText != null)
            {
                weightOutline = totalWeightText.GetComponent<UnityEngine.UI.Outline>();
            }

            // Subscribed here and removed in OnDisable, so cart events only reach an enabled
            // panel.
            GM.OnUIEvent += new GM.GameEvent(ProcessUIEvent);
            RefreshUI();
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
        }

        void OnDisable()
        {
            GM.OnUIEvent -= new GM.GameEvent(ProcessUIEvent);
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.RemoveHints();
        }

        /// <summary>
        /// Must run before items are added or hints shown, since pricing and the hint choice read
        /// shopProperties.
        /// </summary>
        public void Init(ShopProperties shopProperties)
        {
            this.shopProperties = shopProperties;
            sellerName = string.Format("drivers.{0}.name", shopProperties.seller).i18n();
        }

        private void Update()
        {

            // Hints are chosen only while this panel's layer is active; with nothing focused, the
            // focus manager is asked to find focus for this panel.
            if (FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
            {
                GameObject focus = FocusManager.Instance.GetFocusedItem();

                if (focus == null)
                {
                    FocusManager.Instance.FindFocus(this);
                }
                else
                {
                    // Action buttons get a select hint, cart rows (clones named Item) get
                    // remove/add, and any other focused object gets add; shops with brand pages
                    // also get the brands hint.
                    if (focus.name == "Button_Buy" || focus.name == "Button_ClearAll" || focus.name == "Button_Exit")
                    {
                        if (shopProperties.catalogBrandPages)
                        {
                            FocusManager.Instance.ShowHints(
                            Hint.Origin.BottomLeft,
                            Hint.Orientation.Horizontal,
                            HintID.Shoppingcart,
                            new Hint("common.hint.categories", "UISubmitSecondary"),
                            new Hint("common.hint.brands", "UISubmitThird"),
                            new Hint("common.hint.prev_next", "UIPagePrev", "UIPageNext"),
                            new Hint("common.hint.search", "UICancel"),
                            new Hint("common.hint.select", "UISubmit")
                            );
                        }
                        else
                        {
                            FocusManager.Instance.ShowHints(
                            Hint.Origin.BottomLeft,
                            Hint.Orientation.Horizontal,
                            HintID.Shoppingcart,
                            new Hint("common.hint.categories", "UISubmitSecondary"),
                            new Hint("common.hint.prev_next", "UIPagePrev", "UIPageNext"),
                            new Hint("common.hint.search", "UICancel"),
                            new Hint("common.hint.select", "UISubmit")
                            );
                        }
                    }
                    else if(focus.name == "Item")
                    {
                        if (shopProperties.catalogBrandPages)
                        {
                            FocusManager.Instance.ShowHints(
                                Hint.Origin.BottomLeft,
                                Hint.Orientation.Horizontal,
                                HintID.ShoppingcartAddRemove,
                                new Hint("common.hint.categories", "UISubmitSecondary"),
                                new Hint("common.hint.brands", "UISubmitThird"),
                                new Hint("common.hint.prev_next", "UIPagePrev", "UIPageNext"),
                                new Hint("common.hint.search", "UICancel"),
                                new Hint("common.hint.remove_add", "UIPrev", "UINext")
                            );
                        }
                        else
                        {
                            FocusManager.Instance.ShowHints(
                                Hint.Origin.BottomLeft,
                                Hint.Orientation.Horizontal,
                                HintID.ShoppingcartAddRemove,
                                new Hint("common.hint.categories", "UISubmitSecondary"),
                                new Hint("common.hint.prev_next", "UIPagePrev", "UIPageNext"),
                                new Hint("common.hint.search", "UICancel"),
                                new Hint("common.hint.remove_add", "UIPrev", "UINext")
                            );
                        }
                       
                    }
                    else
                    {
                        if (shopProperties.catalogBrandPages)
                        {
                            FocusManager.Instance.ShowHints(
                            Hint.Origin.BottomLeft,
                            Hint.Orientation.Horizontal,
                            HintID.ShoppingcartAdd,
                            new Hint("common.hint.categories", "UISubmitSecondary"),
                            new Hint("common.hint.brands", "UISubmitThird"),
                            new Hint("common.hint.prev_next", "UIPagePrev", "UIPageNext"),
                            new Hint("common.hint.search", "UICancel"),
                            new Hint("common.hint.add", "UISubmit")
                            );
                        }
                        else
                        {
                            FocusManager.Instance.ShowHints(
                            Hint.Origin.BottomLeft,
                            Hint.Orientation.Horizontal,
                            HintID.ShoppingcartAdd,
                            new Hint("common.hint.categories", "UISubmitSecondary"),
                            new Hint("common.hint.prev_next", "UIPagePrev", "UIPageNext"),
                            new Hint("common.hint.search", "UICancel"),
                            new Hint("common.hint.add", "UISubmit")
                            );
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Event names are tested one after another, and for the add and remove events data carries
        /// the product ID.
        /// </summary>
        void ProcessUIEvent(string eventName, string data)
        {
            // A confirmed exit becomes a shop_leave event that reports nothing was bought.
            if (eventName == "shop_exit_yes")
            {
                AudioManager.Instance.PlaySound("sfx.ui.onClick");
                GM.Instance.Event(GameEventType.UI, "shop_leave", "shop_exit");
            }
            if (eventName == "shop_clear_all")
            {
                AudioManager.Instance.PlaySound("sfx.ui.onClick");
                cart.Clear();
                RefreshUI();
            }

            if (eventName == "add_to_shoppingcart")
            {
                // A product already in the cart only raises its count; content that is neither
                // built in nor a purchased DLC opens the store window instead.
                foreach (ShoppingCartItem sci in cart)
                {
                    if (sci.item.productID == data)
                    {
                        if (sci.item.contentOrigin == ContentOrigin.BuiltIn || DLCManager.Instance.IsPurchased(sci.item.contentOrigin.ToString()))
                        {
                            sci.count++;
                            RefreshUI();
                            return;
                        }
                        else
                        {
                            GM.Instance.ShowWindow("Store");
                            return;
                        }
                    }
                }

                // An unknown product ID leaves item null, so nothing is added, though the list is
                // still refreshed.
                ShoppingCartItem newSci = new ShoppingCartItem(data);
                if (newSci.item != null)
                {
                    if (newSci.item.contentOrigin == ContentOrigin.BuiltIn || DLCManager.Instance.IsPurchased(newSci.item.contentOrigin.ToString()))
                    {
                        cart.Add(newSci);
                    }
                    else
                    {
                        GM.Instance.ShowWindow("Store");
                    }
                }
                RefreshUI();
            }
            if (eventName == "remove_from_shoppingcart")
            {
                foreach (ShoppingCartItem sci in cart)
                {
                    if (sci.item.productID == data)
                    {
                        // The entry is dropped when its count reaches zero; returning right after
                        // Remove stops the foreach from stepping on through the changed list.
                        sci.count--;
                        if (sci.count <= 0)
                        {
                            selectedIndex = -1;
                            cart.Remove(sci);
                        }
                        RefreshUI();
                        return;
                    }
                }
            }
        }

        void RefreshUI()
        {
            // Records which row had focus, by child index, before the rows are thrown away, so
            // focus can return to the same position.
            selectedIndex = -1;
            for (int i = 0; i < itemsContainer.childCount; i++)
            {
                if (FocusManager.Instance.GetFocusedItem() == itemsContainer.GetChild(i).gameObject)
                {
                    selectedIndex = i;
                }
            }

            // Builds an empty container with the same RectTransform layout and swaps it in for the
            // old one, rather than deleting rows one by one.
            var container = new GameObject("Container");
            container.transform.SetParent(itemsContainer.parent);

            var itemsContainerRectTransform = itemsContainer.GetComponent<RectTransform>();
            var rt = container.AddComponent<RectTransform>();
            rt.sizeDelta = itemsContainerRectTransform.sizeDelta;


            rt.sizeDelta = itemsContainerRectTransform.sizeDelta;
            rt.anchoredPosition = itemsContainerRectTransform.anchoredPosition;
            rt.pivot = itemsContainerRectTransform.pivot;
            rt.rotation = Quaternion.identity;
            rt.localScale = Vector3.one;
            rt.anchorMin = itemsContainerRectTransform.anchorMin;
            rt.anchorMax = itemsContainerRectTransform.anchorMax;

            // Destroy takes effect at the end of the frame, so the old rows are deactivated first
            // to hide them at once.
            itemsContainer.gameObject.SetActive(false);
            Destroy(itemsContainer.gameObject);
            itemsContainer = container.transform;

            Vector2 itemPos = Vector2.zero;

            balance.text = I18n.Currency(GM.Instance.Player.Balance, true);
            totalPrice = 0f;
            totalWeight = 0f;
            totalSpace = 0f;

            // Keeps the remembered focus inside the new list: if the last of three rows had focus
            // and one entry was removed, selectedIndex drops from 2 to 1.
            if (selectedIndex != -1 && cart.Count - 1 < selectedIndex)
            {
                selectedIndex = cart.Count - 1;
            }

            for (int i = 0; i < cart.Count; i++)
            {
                bool focus = selectedIndex == i;
                GameObject obj = GetObject("Item", itemsContainer);
                if (focus)
                {
                    FocusManager.Instance.SetFocus(obj);
                }
                (obj.GetComponent<RectTransform>()).anchoredPosition = itemPos;
                // Rows stack downward: with rowHeight 66 they sit at y 0, -66, -132.
                itemPos.y -= rowHeight;

                totalWeight += (float)cart[i].item.mass * cart[i].count;
                totalSpace += (float)cart[i].item.space * cart[i].count;
                // Line price is the item's selling price for this shop's price factor times the
                // quantity.
                float price = (float)cart[i].item.GetSellingPrice(shopProperties.priceFactor) * cart[i].count;
                totalPrice += price;
                CartItemButton cib = obj.GetComponent<CartItemButton>();
                if (cib != null)
                {
                    cib.productID = cart[i].item.productID;
                    cib.Value = cart[i].count;
                }

                // Fills the row's texts by matching the names of its child Text objects.
                foreach (Text t in obj.GetComponentsInChildren<Text>())
                {
                    if (t.name == "SumItem_PieceNumber")
                    {
                        t.text = string.Format("{0}x", cart[i].count);
                    }
                    if (t.name == "SumItem_Name")
                    {
                        t.text = cart[i].item.localizedFullName;
                    }
                    if (t.name == "SumItem_Price")
                    {
                        t.text = I18n.Currency(price, true);
                    }
                    if (t.name == "SumItem_Weight")
                    {
                        t.text = "common.shop.kg".i18n((float)cart[i].item.mass * cart[i].count);
                    }
                    if (t.name == "SumItem_Unit")
                    {
                        t.text = "common.shop.unit".i18n((float)cart[i].item.space * cart[i].count);
                    }
                }
            }

            // When driving, capacity comes from the car minus the body's current load; on foot the
            // avatar cargo supplies both values.
            if (car != null)
            {
                massCapacity = car.CargoMassCapacity - body.cargoMass;
                spaceCapacity = car.CargoSpaceCapacity - body.cargoSpaceUsed;
            }
            else
            {
                massCapacity = pCargo.cargoMassCapacity - pCargo.cargoMass;
                spaceCapacity = pCargo.cargoSpaceCapacity - pCargo.cargoSpaceUsed;
            }

            if (capacity != null)
            {
                capacity.text = string.Format("{0} / {1}", "common.shop.kg".i18n(massCapacity), "common.shop.unit".i18n(spaceCapacity));
            }

            if (totalText != null)
            {
                totalText.text = I18n.Currency(totalPrice, true);
                // Green when the player can pay the total, including an exact match.
                if (totalPrice <= player.Balance)
                {
                    totalText.color = greenColor;
                    if (priceOutline != null)
                    {
                        Color editedColor = greenColor;
                        editedColor.a = 0.25f;
                        priceOutline.effectColor = editedColor;
                    }
                }
                else
                {
                    totalText.color = redColor;
                    if (priceOutline != null)
                    {
                        Color editedColor = redColor;
                        editedColor.a = 0.25f;
                        priceOutline.effectColor = editedColor;
                    }
                }
            }

            if (totalWeightText != null)
            {
                totalWeightText.text = string.Format("{0} / {1}", "common.shop.kg".i18n(totalWeight), "common.shop.unit".i18n(totalSpace));
                // Green only when both mass and space fit the remaining room.
                if (totalWeight <= massCapacity && totalSpace <= spaceCapacity)
                {
                    totalWeightText.color = greenColor;
                    if (weightOutline != null)
                    {
                        Color editedColor = greenColor;
                        editedColor.a = 0.25f;
                        weightOutline.effectColor = editedColor;
                    }
                }
                else
                {
                    totalWeightText.color = redColor;
                    if (weightOutline != null)
                    {
                        Color editedColor = redColor;
                        editedColor.a = 0.25f;
                        weightOutline.effectColor = editedColor;
                    }
                }

            }
            // The height covers all rows plus one more: three rows end with itemPos.y at -198,
            // giving 264, and an empty cart gives 66.
            RectTransform parentConRect = parentContainter.GetComponent<RectTransform>();
            parentConRect.sizeDelta = new Vector2(0, Mathf.Abs(itemPos.y) + rowHeight);
        }

        /// <summary>
        /// Clones the first template child with the given name under parent, keeping its local
        /// layout, and renames it to objName so focus code can recognise rows by name; returns null
        /// when no template matches.
        /// </summary>
        public GameObject GetObject(String objName, Transform parent)
        {
            foreach (Transform child in templates)
            {
                if (child.name == objName)
                {
                    GameObject newObj = Instantiate(child.gameObject);
                    newObj.name = objName;
                    newObj.transform.SetParent(parent, false);
                    newObj.SetActive(true);
                    return newObj;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the anchored position of a child found by name under parent, or under this panel
        /// when parent is null; returns zero when the child or its RectTransform is absent.
        /// </summary>
        public Vector2 GetPostition(string objName, Transform parent = null)
        {
            Transform t;
            if (parent != null)
            {
                t = parent.Find(objName);
            }
            else
            {
                t = transform.Find(objName);
            }

            if (t == null)
            {
                return Vector2.zero;
            }

            RectTransform tRT = t.gameObject.GetComponent<RectTransform>();
            if (tRT == null)
            {
                return Vector2.zero;
            }
            return tRT.anchoredPosition;
        }

        /// <summary>
        /// Checks run in a fixed order (balance, then mass, then space), and the first failure
        /// shows a seller dialog and returns; the walk-mode message keys are used when there is no
        /// car body.
        /// </summary>
        public void Buy()
        {
            if (player != null)
            {
                GM.Instance.DialogClear(0f);
                if (GM.Instance.Player.Balance < totalPrice)
                {
                    GM.Instance.Dialog(sellerName, "shop_unsufficient", true);
                    return;
                }
                if (massCapacity < totalWeight)
                {
                    if (body != null)
                    {
                        GM.Instance.Dialog(sellerName, "shop_weightoverload", true);
                        return;
                    }
                    GM.Instance.Dialog(sellerName, "shop_walkmode_weightoverload", true);
                    return;
                }
                if (spaceCapacity < totalSpace)
                {
                    if (body != null)
                    {
                        GM.Instance.Dialog(sellerName, "shop_spaceoverload", true);
                        return;
                    }
                    GM.Instance.Dialog(sellerName, "shop_walkmode_spaceoverload", true);
                    return;
                }

                // Each unit is built separately: a blueprint yields a whole assembly, and
                // otherwise a single part is created from type, name and brand.
                foreach (ShoppingCartItem sci in cart)
                {
                    ShopItem si = sci.item;
                    for (int i = 0; i < sci.count; i++)
                    {
                        JALVIVIK.Vehicle.VComp vehicle = null;
                        string name = si.name;
                        if (si.blueprint)
                        {
                            vehicle = JALVIVIK.Vehicle.VFactory.Instance.LoadFromBlueprint(name);
                        }
                        else
                        {
                            string brand = "" + si.brand;
                            string type = "" + si.type;
                            vehicle = JALVIVIK.Vehicle.VFactory.Instance.CreatePart(type, name, brand);
                        }
                        if (vehicle != null)
                        {
                            // Every component of the built object is recorded in the cargo by
                            // serial and saved, then the temporary object is destroyed.
                            foreach (JALVIVIK.Vehicle.VComp comp in vehicle.Parts)
                            {
                                if (comp != null)
                                {
                                    if (body != null)
                                    {
                                        body.AddItem("" + comp.serial);
                                    }
                                    else
                                    {
                                        pCargo.AddItem("" + comp.serial);
                                    }
                                    JALVIVIK.Vehicle.VFactory.Instance.Save(comp);
                                }
                            }
                            Destroy(vehicle.gameObject);
                        }
                    }
                }

                // Cargo totals grow by the cart totals from the last RefreshUI; the car also
                // updates its visible cargo and weight, while avatar cargo is saved through the
                // player.
                if (body != null)
                {
                    body.cargoMass += totalWeight;
                    body.cargoSpaceUsed += totalSpace;
                    body.UpdateCargoVisibility(body.cargoSpaceUsed);
                    car.SetWeight(true);
                }
                else
                {
                    pCargo.cargoMass += totalWeight;
                    pCargo.cargoSpaceUsed += totalSpace;
                    player.SaveCargo();
                }
                GM.Instance.Player.Balance -= totalPrice;
                // Keeps the larger of the stored record and this purchase.
                Profile.Instance.highestCartValue = Profile.Instance.highestCartValue > totalPrice ? Profile.Instance.highestCartValue : totalPrice;
                AchievementManager.Instance.UpdateAchievements();
                Profile.Instance.Save();
            }
            // Reports a purchase only when the cart total was above zero, and a plain exit
            // otherwise.
            GM.Instance.Event(GameEventType.UI, "shop_leave", totalPrice > 0f ? "shop_buy" : "shop_exit");
        }

        /// <summary>
        /// Only asks for confirmation; the cart is emptied when the shop_clear_all event arrives.
        /// </summary>
        public void ClearAll()
        {
            if (cart.Count != 0)
            {
                GM.Instance.Dialog(sellerName, "shop_sure_clear_all", true);
            }
        }

        /// <summary>
        /// A non-empty cart asks for confirmation first; an empty cart raises shop_exit_yes at
        /// once, which ProcessUIEvent turns into leaving the shop.
        /// </summary>
        public void Exit()
        {
            GM.Instance.DialogClear(0f);
            if (cart.Count != 0)
            {
                GM.Instance.Dialog(sellerName, "shop_sure_exit", true);
                return;
            }
            GM.Instance.Event(GameEventType.UI, "shop_exit_yes", "");
        }

        /// <summary>
        /// Focus is placed on the exit button; the result is FAIL when no button of that name sits
        /// under this panel.
        /// </summary>
        public FindFocusResult FindFocus(bool force)
        {
            Button[] butts = transform.GetComponentsInChildren<Button>();
            if (butts.Length > 0)
            {
                foreach (Button butt in butts)
                {
                    if (butt.name == "Button_Exit")
                    {
                        FocusManager.Instance.SetFocus(butt.gameObject);
                        return FindFocusResult.SUCCESS;
                    }
                }
            }
            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        /// <summary>
        /// A button belongs to this panel when its nearest CanvasGroup, on itself or above, is this
        /// panel's group.
        /// </summary>
        public bool HasButton(Button button)
        {
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            if (cg != null)
            {
                return HasCanvasGroup(cg);
            }
            return false;
        }
        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            if (cg != null)
            {
                return HasCanvasGroup(cg);
            }
            return false;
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
