/*
 * A Unity panel that shows one vehicle part, looked up by serial: its labels and prices, a 2D or
 * 3D preview, and rows for its direct child parts and empty mount points. Assigning Serial runs
 * SetItem, which clears the panel and rebuilds it. It refills the storage-box dropdowns, chooses
 * which action lines to show, builds the rows and then links gamepad navigation explicitly.
 * firstSerial records the first part shown since the panel was enabled, so HideNotepad can step
 * back to a parent or to that part before closing. The action handlers raise GM UI events, while
 * FocusManager drives focus through the IFocusHandler members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
    public class NotepadIteminfo : MonoBehaviour, IFocusHandler {

        public Button fixButton;
        public Button sellButton;
        public Button removeButton;
        public Button installButton;

        public RectTransform removeLine;
        public Dropdown removeDropdown;

        public RectTransform installLine;
        public RectTransform incompLine;

        public RectTransform moveLine;
        public Dropdown moveDropdown;

        public Text fixButtonLabel;
        public Text titleLabel;
        public Text productIdLabel;
        public Text weightLabel;
        public Transform previews3dMount;
        public GameObject previews2dMount;
        public RawImage render3d;
        public Text fixingPriceText;
        public Text sellPriceText;

        public RectTransform firstRow;
        public RectTransform fixLine;
        public GameObject sellUI;

        public Text typeText;
        public Text brandText;
        public Text statusText;
        public Text detailText;

        /// <summary>
        /// The part currently shown. Clear sets it to null, and it stays null when VFactory finds
        /// no part for a serial, so the action handlers test it before using it.
        /// </summary>
        VComp vcomp;

        public GameObject partContainer;
        public GameObject partsItemTemplate;
        public GameObject partsEmptyTemplate;

        /// <summary>
        /// Serial of the first part shown since OnEnable. SetItem sets it only while it is 0 and a
        /// part was found; OnEnable and OnSell reset it to 0.
        /// </summary>
        int firstSerial = 0;

        /// <summary>
        /// Reads 0 when no part is loaded. Any assignment rebuilds the whole panel, so assigning
        /// the current serial again (as OnFix does) refreshes every label after the part changes.
        /// </summary>
        public int Serial {
            get {
                if (vcomp != null) return vcomp.serial;
                else return 0;
            }
            set {
                SetItem(value);
                
            }
        }

        /// <summary>
        /// Offset of the next row from the template's anchored position. Clear resets it, and each
        /// added row moves it down by one row height plus 2 units.
        /// </summary>
        Vector2 nextRawPosition = Vector2.zero;
        float statusTextInterval = 0;
        /// <summary>
        /// Clone made by SetPreview; it is destroyed the next time SetPreview runs.
        /// </summary>
        GameObject activePreviewObject;
        /// <summary>
        /// Storage-box keys, in the same order as the options of both dropdowns, so a dropdown
        /// index maps straight back to a key in OnMove and OnRemove.
        /// </summary>
        List<string> boxes = new List<string>();

        /// <summary>
        /// Caches the CanvasGroup used by the interaction and HasCanvasGroup members, and hides the
        /// 3D render until a 3D preview exists. Any change to the move dropdown's value saves the
        /// chosen box at once through OnMove.
        /// </summary>
        void Awake() {
            canvasGroup = transform.GetComponent<CanvasGroup>();
            if (render3d != null) {
                render3d.enabled = false;
            }
            moveDropdown.onValueChanged.AddListener(a =>
            {
                OnMove();
            });
        }

        /// <summary>
        /// Clear runs before any part is set, and resetting firstSerial makes the next part shown
        /// become the new starting point for HideNotepad.
        /// </summary>
        void OnEnable() {

            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

            Clear();

            firstSerial = 0;

            GM.Instance.Event(GameEventType.UI, "store_item_open", "");

            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
        }

        /// <summary>
        /// Undoes the event and menu-button subscriptions. The focus layer is unregistered
        /// separately, in UnregisterCanvasGroup.
        /// </summary>
        void OnDisable() {
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.Event(GameEventType.UI, "store_item_close", "");
            GM.OnUIEvent -= ProcessUIEvent;
        }

        /// <summary>
        /// The right mouse button acts like the menu button only while this panel's handler is the
        /// current one, so a panel underneath does not react as well.
        /// </summary>
        void Update() {
            if (FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this)) {
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
            }
            if (Input.GetMouseButtonDown(1) && GM.Instance.IsCurrentMenuButtonHandler(OnMenuButtonDown)) {
                OnMenuButtonDown();
            }
        }

        /// <summary>
        /// Empties the labels and hides the fix, sell and remove lines. The install,
        /// incompatibility and move lines are set by SetItem once a part is found.
        /// </summary>
        void Clear() {
            vcomp = null;
            typeText.text = "";
            brandText.text = "";
            statusText.text = "";
            typeText.text = "";
            weightLabel.text = "";
            fixingPriceText.text = "";
            detailText.text = "";
            fixLine.gameObject.SetActive(false);
            sellUI.SetActive(false);
            removeLine.gameObject.SetActive(false);
            titleLabel.text = "";
            productIdLabel.text = "";
            boxes.Clear();
            moveDropdown.ClearOptions();
            removeDropdown.ClearOptions();
            nextRawPosition = Vector2.zero;
            // Rows are dropped by swapping in a fresh empty "List" object that copies the old
            // container's size, anchors and pivot. Destroy only takes effect at the end of the
            // frame, so the old container is deactivated first and its rows vanish at once.
            GameObject newPartContainer = new GameObject("List");
            newPartContainer.transform.SetParent(partContainer.transform.parent);
            RectTransform oldPartContainerRectTransform = partContainer.GetComponent<RectTransform>();
            RectTransform newPartContainerRectTransform = newPartContainer.AddComponent<RectTransform>();
            newPartContainerRectTransform.sizeDelta = oldPartContainerRectTransform.sizeDelta;
            newPartContainerRectTransform.sizeDelta = oldPartContainerRectTransform.sizeDelta;
            newPartContainerRectTransform.anchoredPosition = oldPartContainerRectTransform.anchoredPosition;
            newPartContainerRectTransform.pivot = oldPartContainerRectTransform.pivot;
            newPartContainerRectTransform.rotation = Quaternion.identity;
            newPartContainerRectTransform.localScale = Vector3.one;
            newPartContainerRectTransform.anchorMin = oldPartContainerRectTransform.anchorMin;
            newPartContainerRectTransform.anchorMax = oldPartContainerRectTransform.anchorMax;
            partContainer.SetActive(false);
            Destroy(partContainer);
            partContainer = newPartContainer;
        }

        /// <summary>
        /// Reacts to only two UI event names; all others are ignored.
        /// </summary>
        void ProcessUIEvent(string eventName, string data) {
            switch (eventName) {
                case "notepadinfo_will_be_closed":
                    UnregisterCanvasGroup();
                    break;
                case "notepad_delayed_focus":
                    FocusManager.Instance.FindFocusIfNeeded(this);
                    break;
            }
        }

        /// <summary>
        /// Works as a back step. For example, open part 10 (firstSerial becomes 10), then click
        /// child 25, whose parentSerial is 10. The first call shows 10 again and the second call
        /// closes the window. A part with no parent that isn't the first returns to firstSerial.
        /// With no part loaded, it reopens firstSerial if one exists, otherwise it hides the items
        /// page.
        /// </summary>
        public void HideNotepad() {
            bool notModify = true;
            if (vcomp != null) {
                if (vcomp.serial == firstSerial) {
                    // Discard whole page
                    GM.Instance.HideWindow(name, false);
                } else if (vcomp.parentSerial > 0) {
                    // Discard just this one
                    notModify = false;
                    Serial = vcomp.parentSerial;
                } else {
                    // Return to first serial
                    notModify = false;
                    Serial = firstSerial;
                }
            }
            else if (firstSerial > 0) {
                Serial = firstSerial;
            } else {
                GM.Instance.HideItemsPage(gameObject);
            }
            // The focus layer stays registered only when one of the two middle branches moved the
            // view to another part.
            if (notModify) {
                UnregisterCanvasGroup();
            }
        }

        void UnregisterCanvasGroup() {
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);
        }

        /// <summary>
        /// Order matters here. The dropdowns are filled while vcomp is still null after Clear, so
        /// their value resets trigger OnMove, which returns early without writing a box.
        /// </summary>
        void SetItem(int serial) {
            Clear();

            // Garage boxes minus "box.create". The player's car is always placed first as
            // "brand\nplate", and any earlier copy is removed so it appears once. For example,
            // brand "Rally" with plate "\"K12\"" gives "Rally\nK12".
            boxes = ParkingManager.Instance.GetStorageBoxes("garage");
            int carBoxIndex = boxes.IndexOf("box.create");
            if (carBoxIndex != -1)
            {
                boxes.RemoveAt(carBoxIndex);
            }

            if(GM.Instance.Player != null && GM.Instance.Player.car != null)
            {
                CarLogic carLogic = GM.Instance.Player.car;
                Stats carStats = (Stats)carLogic.Get("Stats", "Root");

                if(carStats != null)
                {
                    string carTitle = string.Format("{0}\n{1}", carLogic.carBrand, carStats.NumberPlate.Trim('"'));
                    int carTitleIndex = boxes.IndexOf(carTitle);
                    if (carTitleIndex != -1)
                    {
                        boxes.RemoveAt(carTitleIndex);
                    }
                    boxes.Insert(0, carTitle); // insert a box with car name into box list
                }
            }

            // One display string per key keeps dropdown indices aligned with boxes. "box." keys
            // are localised as "notepad.<key>", "customBox." keys use the profile's custom title,
            // empty keys show "-", and car titles turn the newline into a space ("Rally K12").
            List<string> list = new List<string>();
            foreach(string b in boxes)
            {
                if (b.StartsWith("box."))
                {
                    list.Add(I18nExtension.i18n(String.Format("notepad.{0}", b)));
                } else if (b.StartsWith("customBox."))
                {
                    list.Add(Profile.Instance.GetCustomBoxTitle(b));
                }
                else if (string.IsNullOrEmpty(b))
                {
                    list.Add("-");
                }
                else
                {
                    list.Add(b.Replace("\n", " "));
                }
            }
            moveDropdown.AddOptions(list);
            moveDropdown.RefreshShownValue();
            moveDropdown.value = 0;
            removeDropdown.AddOptions(list);
            removeDropdown.RefreshShownValue();
            removeDropdown.value = 0;

            // An unknown serial leaves vcomp null. The labels, action lines, rows and preview are
            // then skipped, but navigation reset and focus still run.
            vcomp = VFactory.Instance.GetPart(serial);

            if (vcomp != null) {
                if (firstSerial == 0) firstSerial = serial;

                // set default pos in dropdowns of parts
                if (vcomp.GetCondition() == VComp.Condition.BAD) {
                    int box = boxes.IndexOf("box.trash");
                    if (box != -1) {
                        removeDropdown.value = box;
                    }
                }
                // Preselects the box the part is already in. vcomp is set by now, so a change from
                // index 0 goes through the dropdown listener and runs OnMove, which writes that
                // same box back and raises ComponentMoved.
                int posBox = boxes.IndexOf(vcomp.StorageBox);
                if(posBox != -1)
                {
                    moveDropdown.value = posBox;
                }

                titleLabel.text = GM.Instance.GetVCompData("name", vcomp);
                productIdLabel.text = vcomp.productID;
                typeText.text = GM.Instance.GetVCompData("id_title", vcomp);
                brandText.text = GM.Instance.GetVCompData("brand", vcomp);
                statusText.text = GM.Instance.GetVCompData("status", vcomp);
                fixingPriceText.text = GM.Instance.GetVCompData("repaircost", vcomp);
                sellPriceText.text = GM.Instance.GetVCompData("sellprice", vcomp);
                detailText.text = vcomp.GetDetailedInfo(I18nExtension.i18n("vcomp.info." + vcomp.Id));
                weightLabel.text = GM.Instance.GetVCompData("weight", vcomp);

                // Install mode applies when the requested mount point begins with this part's
                // mount point. Compatibility is checked against the install parent, and only the
                // install line or the incompatibility line shows; every other action is hidden.
                if (GM.Installing && GM.installMountPoint.StartsWith(vcomp.MountPoint))
                {

                    if (vcomp.CheckCompatibility(VFactory.Instance.GetPart(GM.installParent)) == Compatibility.Compatible)
                    {
                        installLine.gameObject.SetActive(true);
                        incompLine.gameObject.SetActive(false);
                    }
                    else
                    {
                        installLine.gameObject.SetActive(false);
                        incompLine.gameObject.SetActive(true);
                    }
                    removeLine.gameObject.SetActive(false);
                    fixLine.gameObject.SetActive(false);
                    moveLine.gameObject.SetActive(false);

                    sellUI.SetActive(false);
                }
                else
                {
                    // Loose parts (parentSerial 0) can be sold and moved, and attached parts can
                    // be removed only if they are detachable. The fix line shows when Modifier has
                    // reached maxRepairDamage and a repair costs something. The move line then
                    // sits 60 units below it; otherwise it takes the fix line's place.
                    installLine.gameObject.SetActive(false);

                    sellUI.SetActive(vcomp.parentSerial == 0);

                    moveLine.gameObject.SetActive(vcomp.parentSerial == 0);
                    removeLine.gameObject.SetActive(vcomp.parentSerial != 0 && vcomp.detachable);

                    if (vcomp.Modifier >= vcomp.maxRepairDamage && vcomp.RepairCost > 0) {
                        fixLine.gameObject.SetActive(true);
                        moveLine.anchoredPosition = fixLine.anchoredPosition - new Vector2(0, 60);
                    } else {
                        fixLine.gameObject.SetActive(false);
                        moveLine.anchoredPosition = fixLine.anchoredPosition;
                    }
                }

                // Only direct children get rows: the part itself, deeper descendants, None and Oil
                // entries are skipped.
                foreach (VComp child in vcomp.Parts) {
                    if (child.serial != vcomp.serial && child.parentSerial == vcomp.serial && child.Id != VComponent.None && child.Id != VComponent.Oil) {
                        AddPartRaw(child);
                    }
                }

                // Empty mount points from GetMountPoints(true) follow the part rows, except
                // OilMount.
                foreach (GameObject go in vcomp.GetMountPoints(true)) {
                    if (go.name != "OilMount") {
                        AddEmptyRow(go.name);
                    }
                }

                SetPreview();
            }

            // Navigation first goes back to automatic. When the first row is a Button, an explicit
            // up/down chain then links the lowest visible action control to the first two rows.
            ResetNavigation();

            Transform partButton = partContainer.transform.childCount > 0 ? partContainer.transform.GetChild(0) : null;

            if (partButton != null) {
                Transform partButton2 = partContainer.transform.childCount > 1 ? partContainer.transform.GetChild(1) : null;
                Selectable partButtonSelectable2 = partButton2 == null ? null : partButton2.GetComponent<Selectable>();

                Selectable partButtonSelectable = partButton.GetComponent<Button>();
                if (partButtonSelectable != null) {
                    // The action the rows link up to: the install button in install mode, else the
                    // sell button for loose parts, else the remove button.
                    Selectable leftNavigation = removeButton;
                    if (installLine.gameObject.activeSelf)
                        leftNavigation = installButton;
                    else if (sellUI.activeSelf)
                        leftNavigation = sellButton;

                    // Fix is visible without move. Fix goes up to the action button and down to
                    // the first row, and the first row goes back up to fix and down to the second
                    // row, or nowhere if there is none.
                    if (fixLine.gameObject.activeSelf && !moveLine.gameObject.activeSelf) {
                        Navigation newNav4 = fixButton.navigation;
                        newNav4.mode = Navigation.Mode.Explicit;
                        newNav4.selectOnUp = leftNavigation;
                        newNav4.selectOnDown = partButtonSelectable;
                        fixButton.navigation = newNav4;

                        Navigation newNav5 = partButtonSelectable.navigation;
                        newNav5.mode = Navigation.Mode.Explicit;
                        newNav5.selectOnUp = fixButton;
                        newNav5.selectOnDown = partButtonSelectable2 != null ? partButtonSelectable2 : null;
                        partButtonSelectable.navigation = newNav5;
                    } else if (moveLine.gameObject.activeSelf) {
                        Navigation newNav1 = moveDropdown.navigation;
                        newNav1.mode = Navigation.Mode.Explicit;
                        newNav1.selectOnUp = fixLine.gameObject.activeSelf ? fixButton : leftNavigation;
                        newNav1.selectOnDown = partButtonSelectable;
                        moveDropdown.navigation = newNav1;

                        Navigation newNav5 = partButtonSelectable.navigation;
                        newNav5.mode = Navigation.Mode.Explicit;
                        newNav5.selectOnUp = moveDropdown;
                        newNav5.selectOnDown = partButtonSelectable2 != null ? partButtonSelectable2 : null;
                        partButtonSelectable.navigation = newNav5;
                    } else {
                        Navigation newNav4 = leftNavigation.navigation; // installation line or removal line
                        newNav4.mode = Navigation.Mode.Explicit;
                        newNav4.selectOnDown = partButtonSelectable;
                        if (leftNavigation == removeButton)
                            newNav4.selectOnLeft = removeDropdown;
                        leftNavigation.navigation = newNav4;

                        Navigation newNav5 = partButtonSelectable.navigation;
                        newNav5.mode = Navigation.Mode.Explicit;
                        newNav5.selectOnUp = leftNavigation;
                        newNav5.selectOnDown = partButtonSelectable2 != null ? partButtonSelectable2 : null;
                        partButtonSelectable.navigation = newNav5;
                    }
                }
            }

            FocusManager.Instance.FindFocusIfNeeded(this);
        }

        /// <summary>
        /// Puts these four controls back to automatic, so explicit links built for a previous part
        /// do not stay in place when their lines are hidden.
        /// </summary>
        void ResetNavigation() {
            Navigation newNav1 = moveDropdown.navigation;
            newNav1.mode = Navigation.Mode.Automatic;
            moveDropdown.navigation = newNav1;

            Navigation newNav2 = sellButton.navigation;
            newNav2.mode = Navigation.Mode.Automatic;
            sellButton.navigation = newNav2;

            Navigation newNav3 = removeButton.navigation;
            newNav3.mode = Navigation.Mode.Automatic;
            removeButton.navigation = newNav3;

            Navigation newNav4 = fixButton.navigation;
            newNav4.mode = Navigation.Mode.Automatic;
            fixButton.navigation = newNav4;
        }

        /// <summary>
        /// The row is named after the mount point, so OnClick sees "Mount" in the button name and
        /// starts an install. Rows fill one column and then wrap once to a second column.
        /// </summary>
        void AddEmptyRow(string mp) {
            // Add separate element for parts menu
            GameObject row = GameObject.Instantiate(partsEmptyTemplate) as GameObject;
            if (row != null) {
                row.transform.SetParent(partContainer.transform, false);

                row.name = mp;

                RectTransform rt = row.GetComponent<RectTransform>();
                rt.anchoredPosition = partsEmptyTemplate.GetComponent<RectTransform>().anchoredPosition + nextRawPosition;

                // Wrap check, with a 30-unit row height (32-unit step): placing the row at y =
                // -320 triggers the wrap. The offset becomes (width + 2, 0), and the decrement
                // below sends the next row to (width + 2, -32). The x == 0 test allows only one
                // wrap.
                if (nextRawPosition.x == 0 && nextRawPosition.y <= (rt.sizeDelta.y + 2) * -10) {
                    nextRawPosition = new Vector2(rt.sizeDelta.x + 2, 0);
                }

                nextRawPosition.y -= rt.sizeDelta.y + 2;

                Text[] texts = row.GetComponentsInChildren<Text>();
                foreach (Text text in texts) {
                    if (text.name == "TypeLabel") {
                        text.text = I18nExtension.i18n("vcomp.mount." + mp);
                    } else if (text.name == "ItemLabel") {
                        text.text = "empty";
                    }
                }

                row.SetActive(true);
            }
        }

        /// <summary>
        /// The row is named with the part's serial, so OnClick can parse it back and open that
        /// child. If the clone lacks a RectTransform, it stays parented but is not positioned or
        /// labelled.
        /// </summary>
        void AddPartRaw(VComp comp) {
            GameObject row = GameObject.Instantiate(partsItemTemplate) as GameObject;
            if (row != null) {
                row.transform.SetParent(partContainer.transform, false);

                row.name = comp.serial.ToString();

                RectTransform rt = row.GetComponent<RectTransform>();

                if (rt == null) return;

                rt.anchoredPosition = partsItemTemplate.GetComponent<RectTransform>().anchoredPosition + nextRawPosition;

                // The decrement comes before the wrap check here. With a 32-unit step, the tenth
                // row is placed at -288, the offset reaches -320, and the next row starts the
                // second column at y 0.
                nextRawPosition.y -= rt.sizeDelta.y + 2;

                if (nextRawPosition.x == 0 && nextRawPosition.y <= (rt.sizeDelta.y + 2) * -10) {
                    nextRawPosition = new Vector2(rt.sizeDelta.x + 2, 0);
                }

                Text[] texts = row.GetComponentsInChildren<Text>();
                foreach (Text text in texts) {
                    if (text.name == "TypeLabel") {
                        text.text = GM.Instance.GetVCompData("id", comp);
                    } else if (text.name == "ItemLabel") {
                        text.text = GM.Instance.GetVCompData("name", comp);
                    } else if (text.name == "StatusLabel") {
                        text.text = GM.Instance.GetVCompData("status", comp);
                    } else if (text.name == "BrandLabel") {
                        text.text = GM.Instance.GetVCompData("brand", comp);
                    }
                }

                row.SetActive(true);
            }
        }

        /// <summary>
        /// The previous preview is destroyed first. Dashboards and gauges use their 2D graphic when
        /// they have one and return; every other part gets a 3D clone. A dashboard or gauge without
        /// a 2D graphic adds nothing, and render3d keeps its previous state.
        /// </summary>
        void SetPreview() {
            if (activePreviewObject != null) {
                activePreviewObject.SetActive(false);
                Destroy(activePreviewObject);
            }

            RectTransform[] rects2d = previews2dMount.GetComponentsInChildren<RectTransform>();

            if (rects2d != null) {
                if (vcomp.Id == VComponent.Dashboard) {
                    Dashboard dash = vcomp as Dashboard;
                    if (dash.gfx2d != null) {
                        foreach (RectTransform rect in rects2d) {
                            if (rect.name == "DashMount") {
                                GameObject fab = GameObject.Instantiate(dash.gfx2d.gameObject);
                                fab.transform.SetParent(rect.transform, false);
                                RectTransform fabRt = fab.GetComponent<RectTransform>();
                                if (fabRt != null) {
                                    // Fits the longer side into 256 units but never enlarges. A
                                    // 512x300 graphic scales by 0.5, while a 200x100 graphic gives
                                    // 1.28, which is clamped to 1.
                                    float scale = 256.0f / Mathf.Max(fabRt.sizeDelta.x, fabRt.sizeDelta.y);
                                    if (scale > 1) scale = 1.0f;
                                    fabRt.localScale = new Vector2(scale, scale);
                                    fabRt.gameObject.SetActive(true);
                                    activePreviewObject = fabRt.gameObject;
                                    render3d.enabled = false;
                                }
                            }
                        }

                        return;
                    }
                } else if (
                    vcomp.Id == VComponent.RpmGauge ||
                    vcomp.Id == VComponent.Speedometer ||
                    vcomp.Id == VComponent.WaterTempGauge ||
                    vcomp.Id == VComponent.OilTempGauge ||
                    vcomp.Id == VComponent.FuelLevelGauge ||
                    vcomp.Id == VComponent.BatteryChargeGauge ||
                    vcomp.Id == VComponent.BatteryLevelGauge ||
                    vcomp.Id == VComponent.ClockGauge ||
                    vcomp.Id == VComponent.BoostGauge ||
                    vcomp.Id == VComponent.TireTempGauge ||
                    vcomp.Id == VComponent.MultiGauge
                    ) {
                    Instrument g = vcomp as Instrument;
                    if (g.gfx2d != null) {
                        foreach (RectTransform rect in rects2d) {
                            if (rect.name == "GaugeMount") {
                                GameObject fab = GameObject.Instantiate(g.gfx2d.gameObject);
                                fab.transform.SetParent(rect.transform, false);
                                RectTransform fabRt = fab.GetComponent<RectTransform>();
                                if (fabRt != null) {
                                    float scale = 256.0f / Mathf.Max(fabRt.sizeDelta.x, fabRt.sizeDelta.y);
                                    if (scale > 1) scale = 1.0f;
                                    fabRt.localScale = new Vector2(scale, scale);
                                    fabRt.gameObject.SetActive(true);
                                    activePreviewObject = fabRt.gameObject;
                                    render3d.enabled = false;
                                }
                            }
                        }

                        return;
                    }
                } else {

                    // Paintable parts set up their paint material before the "3D" child is cloned.
                    if (vcomp is VCompPaintable) {
                        (vcomp as VCompPaintable).InitPaintMaterial();
                    }

                    Transform preview3d = VFactory.FindChild(vcomp.transform, "3D");
                    if (preview3d != null) {
                        // The clone starts at the origin. Its initial transform is restored and
                        // its outline is made invisible, so the preview does not show an in-world
                        // highlight.
                        Transform gfx = Transform.Instantiate(preview3d, Vector3.zero, Quaternion.identity);
                        if (gfx != null) {
                            vcomp.RestoreInitialTransform(gfx.gameObject);

                            Outline gfxOutline = gfx.gameObject.GetComponent<Outline>();
                            if (gfxOutline != null)
                            {
                                gfxOutline.OutlineWidth = 0f;
                                gfxOutline.OutlineColor = Color.clear;
                            }

                            gfx.SetParent(previews3dMount, false);

                            // Every child moves to the same layer as the root, so anything
                            // filtering by that layer sees the whole model.
                            SetLayerRecursively(gfx.gameObject, LayerMask.NameToLayer("Newspaper"));

                            // A "PhotoTransform" child, when present, sets the clone's local pose
                            // before SetPhotoPose adjusts it.
                            Transform phototransform = VFactory.FindChild(vcomp.transform, "PhotoTransform");
                            if (phototransform != null) {
                                gfx.localPosition = phototransform.localPosition;
                                gfx.localRotation = phototransform.localRotation;
                                gfx.localScale = phototransform.localScale;
                            }

                            gfx.gameObject.SetActive(true);

                            vcomp.SetPhotoPose(gfx);

                            activePreviewObject = gfx.gameObject;
                            render3d.enabled = true;
                        }
                    }
                }
            }
        }

        void SetLayerRecursively(GameObject obj, int newLayer) {
            obj.layer = newLayer;
            foreach (Transform child in obj.transform) {
                SetLayerRecursively(child.gameObject, newLayer);
            }
        }

        /// <summary>
        /// The mission can veto a repair. With a balance of 500 and a RepairCost of 120, the
        /// balance becomes 380, MechanicPoints goes up by 1 and Modifier is set to 1. Re-assigning
        /// Serial then redraws the panel with the repaired values.
        /// </summary>
        public void OnFix() {
            if (vcomp == null) return;

            Mission mission = MissionControl.Instance.Mission;
            if (mission != null && !mission.AllowPartToFix(vcomp, true)) {
                return;
            }

            if (GM.Instance.Player.Balance >= vcomp.RepairCost) {
                GM.Instance.Player.Balance -= vcomp.RepairCost;
                GM.Instance.Player.MechanicPoints += 1;
                vcomp.Modifier = 1f;
                Serial = vcomp.serial;
                GM.Instance.Event(GameEventType.UI, "ComponentChanged", vcomp.Id.ToString());

                GM.Instance.Event(GameEventType.UI, "refresh_mechanicbutton_percents", "");
            } else {
                GM.Instance.Message("message.nobalance");
            }
        }

        /// <summary>
        /// Maps the dropdown index back to a box key through boxes, which shares its order, and
        /// stores it on the part.
        /// </summary>
        public void OnMove() {
            if (vcomp == null) return;

            vcomp.StorageBox = boxes[moveDropdown.value]; // box name
            AudioManager.Instance.PlaySound("sfx.ui.onClick");

            GM.Instance.Event(GameEventType.UI, "ComponentMoved", vcomp.Id.ToString());
        }

        /// <summary>
        /// The serial string is captured before vcomp is cleared. Serial = 0 rebuilds the panel for
        /// serial 0. With firstSerial also at 0, HideNotepad then hides the items page whenever no
        /// part is loaded.
        /// </summary>
        public void OnSell() {
            if (vcomp == null) return;

            String data = vcomp.serial.ToString();

            vcomp = null;
            Serial = 0;
            firstSerial = 0;
            HideNotepad();
            GM.Instance.Event(GameEventType.UI, "sell_item", data);
            GM.Instance.Event(GameEventType.UI, "ComponentChanged", "");
        }

        /// <summary>
        /// The mission can veto removal. The part leaves the car's damage system before the event,
        /// whose data is "serial,boxKey", for example "42,box.trash", with the key taken from the
        /// remove dropdown.
        /// </summary>
        public void OnRemove() {
            if (vcomp != null) {
                Mission mission = MissionControl.Instance.Mission;
                if (mission != null && !mission.AllowPartToRemove(vcomp, true)) {
                    return;
                }

                if (vcomp.Car != null)
                    vcomp.Car.damageSystem.Remove(vcomp);
                string data = String.Format("{0},{1}", vcomp.serial, boxes[removeDropdown.value]);
                GM.Instance.Event(GameEventType.UI, "remove_component", data);
                GM.Instance.Event(GameEventType.UI, "ComponentRemoved", "");
                HideNotepad();
            }
        }

        /// <summary>
        /// Raises the install event for the part, then clears the car's outlines and adds the part
        /// to its damage system before closing.
        /// </summary>
        public void OnInstall() {
            if (vcomp != null) {
                GM.Instance.Event(GameEventType.UI, "install_component", vcomp.serial.ToString());
            }
            if (vcomp.Car != null) {
                vcomp.Car.DisableAllOutlines(true);
                vcomp.Car.damageSystem.Add(vcomp);
            }
            HideNotepad();
            GM.Instance.Event(GameEventType.UI, "ComponentInstalled", "");
        }

        /// <summary>
        /// Buttons whose name contains "Mount" are empty-mount rows. They record this part as
        /// GM.installParent and the mount name as GM.installMountPoint, then open the item list.
        /// Every other button name is read as a child serial; Int32.Parse throws on a non-numeric
        /// name.
        /// </summary>
        public void OnClick(UnityEngine.UI.Button btn) {
            string name = btn.name;

            if (name.Contains("Mount")) {

                if (vcomp != null) {
                    GM.installParent = vcomp.serial;
                    GM.installMountPoint = name;
                    GM.Instance.Event(GameEventType.UI, "notepad_from_category_to_list");
                    GM.Instance.ShowItem(0);
                }

                return;
            }

            int serial = Int32.Parse(name);
            Serial = serial;
        }

        void OnMenuButtonDown() {
            HideNotepad();
        }

        /// <summary>
        /// Focuses the first Button, in hierarchy order, that is active and whose navigation mode
        /// is not None.
        /// </summary>
        public FindFocusResult FindFocus(bool force) {
            Button[] buttons = transform.GetComponentsInChildren<Button>();
            foreach (Button button in buttons) {
                if (button.navigation.mode != Navigation.Mode.None && button.gameObject.activeInHierarchy) {
                    FocusManager.Instance.SetFocus(button.gameObject);
                    return FindFocusResult.SUCCESS;
                }
            }
            return FindFocusResult.FAIL;
        }

        CanvasGroup canvasGroup;

        public void EnableInteraction() {
            canvasGroup.interactable = true;
        }
        public void DisableInteraction() {
            canvasGroup.interactable = false;
        }
        /// <summary>
        /// True when the nearest CanvasGroup above the button is this panel's own group.
        /// </summary>
        public bool HasButton(Button button) {
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg && HasCanvasGroup(cg);
        }
        public bool HasObject(GameObject obj) {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return cg && HasCanvasGroup(cg);
        }
        public bool HasCanvasGroup(CanvasGroup cg) {
            return canvasGroup == cg;
        }
        public Transform GetTransform() {
            return transform;
        }
    }
}
