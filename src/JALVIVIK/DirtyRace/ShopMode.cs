/*
 * Runs the in-shop game mode. StartGame finds the shop whose ID matches shopID. It then spawns the
 * seller avatar, enables the interior, sets the camera and the greeting dialog, and switches the
 * player's controls to UI. GM UI events then open the catalog and cart UI, show seller info
 * dialogs, or leave the shop. Leaving destroys the UI and switches to DRIVE mode, and ExitGame
 * then places the car at the shop exit and removes the avatar and interior. OpenTimeOfShop
 * supplies opening hours to the boards.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ShopMode : Game
    {
        public string             shopID;
        public ShopProperties[]   shops;

        /// <summary>
        /// Index into shops, shared by all methods; -1 means no shop matched. ProcessUIEvent,
        /// CreateShopUI and AddSellerAvatar index shops with it without checking it first.
        /// </summary>
        private int                activeShop = -1;
        private GameObject         sellerObj;
        private string             localizedSellerName;

        // In-game catalog & shopping cart interface
        private Catalog            catalog;
        private ShoppingCart       shoppingCart;

        public override void StartGame()
        {
            base.StartGame();

            GM.Instance.DialogClear(0.0f);
            GM.OnUIEvent += ProcessUIEvent;

            for (int i = 0; i < shops.Length; i++)
            {
                // The first shop with a matching ID wins, and its exit transform becomes the car
                // position.
                if (shops[i].ID == shopID)
                {
                    activeShop = i;
                    carPosition = shops[i].exitCarPosition;
                    break;
                }
            }

            // With no match, setup is skipped and a shop_leave UI event is raised at once.
            if (activeShop == -1)
            {
                GM.Instance.Event(GameEventType.UI, "shop_leave", "", 0.0f);
                return;
            }

            // The seller's display name comes from the key "drivers.<seller>.name". The greeting
            // dialog uses "<seller>_shop".
            localizedSellerName = string.Format("drivers.{0}.name", shops[activeShop].seller).i18n();
            AddSellerAvatar(localizedSellerName);

            if (shops[activeShop].interior != null)
            {
                shops[activeShop].interior.SetActive(true);
            }

            CameraManager.Instance.SetCamera(shops[activeShop].ID, false);
            GM.Instance.Dialog(localizedSellerName, shops[activeShop].seller + "_shop", true);
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

            GM.Instance.gameController.player.SetControllerMode(ControllerMode.UI);
        }

        public override void ExitGame()
        {
            base.ExitGame();

            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

            // The car is moved to the exit and handed back to player control only when returning
            // to DRIVE with a valid shop.
            if (gameCtrl.ActiveMode == GameController.Mode.DRIVE)
            {
                CarLogic player = this.player.car;
                if (player != null)
                {
                    if (activeShop >= 0)
                    {
                        player.SetPosition(shops[activeShop].exitCarPosition.position, shops[activeShop].exitCarPosition.rotation, 0.0f);
                    }
                    GM.Instance.Player.AI = AIMode.Player;
                }
            }
            if (sellerObj != null)
            {
                Destroy(sellerObj);
            }
            // activeShop is checked here because ExitGame can follow a StartGame that found no
            // shop.
            if (activeShop >= 0 && shops[activeShop].interior != null)
            {
                shops[activeShop].interior.SetActive(false);
            }

            FocusManager.Instance.Cleanup();
            FocusManager.Instance.RemoveHints();
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        public float[] OpenTimeOfShop(string shopID)
        {
            // Both values stay 0 when no shop matches, which ShopBoardToggle treats as never open.
            // If several shops share an ID, the last one wins.
            float[] times = new float[2]; //Shop opening times in hours
            if (shops != null)
            {
                foreach (var shop in shops)
                {
                    if (shop.ID == shopID)
                    {
                        times[0] = shop.openingTime;
                        times[1] = shop.closingTime;
                    }
                }
            }

            return times;
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                // Each purchase case builds ShopUI and then shows a catalog dialog. The euroa and
                // wheel cases also raise a UI event naming the catalog.
                case "shop_begin_purchase_parts":
                    CreateShopUI();
                    GM.Instance.Dialog(localizedSellerName, "shop_catalog_parts", true);
                    break;
                case "shop_begin_purchase_tire":
                    CreateShopUI();
                    GM.Instance.Dialog(localizedSellerName, "shop_catalog_tire", true);
                    break;
                case "shop_begin_purchase_euroa":
                    CreateShopUI();
                    GM.Instance.Dialog(localizedSellerName, "shop_catalog_euroa", true);
                    GM.Instance.Event(GameEventType.UI, "catalog_euroa");
                    break;
                case "shop_begin_purchase_wheel":
                    CreateShopUI();
                    GM.Instance.Dialog(localizedSellerName, "shop_catalog_wheel", true);
                    GM.Instance.Event(GameEventType.UI, "catalog_wheels");
                    break;
                case "shop_info_tire":
                case "shop_info_slick":
                case "shop_info_offroad":
                case "shop_info_tune":
                    // After the info line, the seller's main shop dialog is shown again so the
                    // conversation returns to its menu.
                    GM.Instance.Dialog(localizedSellerName, eventName, true);
                    GM.Instance.Dialog(localizedSellerName, shops[activeShop].seller + "_shop", true);
                    break;
                case "shop_leave":
                case "shop_leave_msg":
                    // shop_leave_msg always ends with the "shop_exit" dialog. For shop_leave, the
                    // event data is the dialog key shown after leaving, and empty data shows
                    // nothing.
                    if (eventName == "shop_leave_msg")
                    {
                        data = "shop_exit";
                    }
                    // The UI is torn down before the switch to DRIVE, and the farewell dialog is
                    // shown only after the switch.
                    DestroyShopUI();
                    gameCtrl.SwitchMode(GameController.Mode.DRIVE, false);
                    if (!String.IsNullOrEmpty(data))
                    {
                        GM.Instance.Dialog(localizedSellerName, data, true);
                    }
                    break;
                default:
                    break;
            }

        }

        private void CreateShopUI()
        {
            GameObject shopObj = GM.Instance.CreateUI("ShopUI", 200, true);

            // If the catalog is missing, the cart is not initialized either. Both receive the
            // active shop's properties.
            catalog = (Catalog) shopObj.GetComponentInChildren<Catalog>();
            if (catalog == null)
            {
                return;
            }
            catalog.Init(shops[activeShop]);

            shoppingCart = (ShoppingCart) shopObj.GetComponentInChildren<ShoppingCart>();
            if (shoppingCart == null)
            {
                return;
            }
            shoppingCart.Init(shops[activeShop]);
        }

        private void DestroyShopUI()
        {
            GM.Instance.DestroyUI("ShopUI");
        }

        public void AddSellerAvatar(string sellerName)
        {
            string path = "Avatar/Racers/" + shops[activeShop].seller;
            try
            {
                // Resources.Load returns null for a missing path. Instantiate then throws, and the
                // empty catch swallows it, so the shop runs without an avatar.
                sellerObj = Instantiate(Resources.Load<GameObject>(path));
                if (sellerObj == null)
                {
                    return;
                }

                // The avatar is parented without keeping its world pose. Its world position and
                // rotation are then set from sellerPosition.
                sellerObj.transform.SetParent(transform, false);
                sellerObj.transform.position = shops[activeShop].sellerPosition.position;
                sellerObj.transform.rotation = shops[activeShop].sellerPosition.rotation;
                sellerObj.transform.localScale = Vector3.one;

                var sellerAvatar = sellerObj.GetComponentInChildren<JALVIVIK.Avatar.LocoAvatar>();
                if (sellerAvatar == null)
                {
                    // A prefab without a LocoAvatar is removed. Unity's null check in ExitGame
                    // treats the destroyed sellerObj as null.
                    Destroy(sellerObj);
                    return;
                }
                sellerAvatar.name = sellerName;
            }
            catch (Exception)
            {
            }
        }

        private void OnMenuButtonDown()
        {
            // Until CreateShopUI finds a cart, the menu button does nothing. Afterwards it
            // delegates to the cart's Exit.
            if (shoppingCart)
            {
                shoppingCart.Exit();
            }
        }
    }
}
