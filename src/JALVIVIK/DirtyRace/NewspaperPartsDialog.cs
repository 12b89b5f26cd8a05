/*
 * Presents an ad's parts for purchase as a set of pages. SetAd builds a vehicle component for each
 * blueprint and item of the ad and creates one datasheet from a template for each component. It
 * moves each component's 2D gauge or dashboard graphic, or its 3D model, into the dialog's preview
 * mounts, then destroys the components. The ActivePage setter pages through the datasheets, hiding
 * the old datasheet and preview and showing the new one. The previews list is kept index-aligned
 * with the datasheet children. Buy and reject UI events raise game events and close the dialog
 * through OnMenuButtonDown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    using Vehicle;

    public class NewspaperPartsDialog : MonoBehaviour, IFocusHandler
    {
        public Text speaker;
        public Text text;
        public Image favoriteOn;
        public Button prevButton;
        public Button nextButton;
        public Text pages;
        public Image favoriteOff;

        public RectTransform datasheets;
        public RectTransform template;

        public Transform previews3dMount;
        public GameObject previews2dMount;

        public RawImage render3d;

        /// <summary>
        /// Index-aligned with the children of datasheets; an entry is null for a page that has no
        /// preview, so page i always uses previews[i].
        /// </summary>
        private List<GameObject> previews = new List<GameObject>();
        /// <summary>
        /// Materials cloned for 3D preview renderers; this dialog owns them and destroys them in
        /// OnDisable.
        /// </summary>
        private HashSet<Material> materialInstances = new HashSet<Material>();

        private CanvasGroup canvasGroup;

        private Ad ad;
        private int activePage = 0;
        /// <summary>
        /// The setter hides the current page before switching, clamps the new index, shows the new
        /// page, and refreshes the paging controls.
        /// </summary>
        private int ActivePage
        {
            get
            {
                return this.activePage;
            }
            set
            {
                if(datasheets != null && datasheets.transform.childCount > activePage)
                {
                    datasheets.transform.GetChild(activePage).gameObject.SetActive(false);
                }

                if(previews != null && previews.Count > activePage)
                {
                    if(previews[activePage] != null)
                    {
                        previews[activePage].SetActive(false);
                        if(previews[activePage].name == "3D")
                        {
                            render3d.enabled = false;
                        }
                    }
                }

                activePage = value;

                // Clamps a step past the end: with 3 datasheets, Next on page 2 sets 3, which
                // becomes 2.
                if(activePage == datasheets.childCount)
                {
                    activePage = datasheets.childCount - 1;
                }

                // Clamps a step before the start: Prev on page 0 sets -1, which becomes 0.
                if(activePage < 0)
                {
                    activePage = 0;
                }
                
                if(datasheets != null && datasheets.transform.childCount > activePage)
                {
                    datasheets.transform.GetChild(activePage).gameObject.SetActive(true);
                }

                if(previews != null && previews.Count > activePage)
                {
                    if(previews[activePage] != null)
                    {
                        previews[activePage].SetActive(true);
                        // Only a preview named "3D", the model taken from a component, needs the
                        // render image shown; 2D gauge previews do not.
                        if(previews[activePage].name == "3D")
                        {
                            render3d.enabled = true;
                        }
                    }
                }

                UpdateButtons();
            }
        }

        private void Awake()
        {
            // Cached for EnableInteraction, DisableInteraction and HasCanvasGroup.
            this.canvasGroup = this.transform.GetComponent<CanvasGroup>();

            if(this.render3d != null)
            {
                // Starts hidden so the render image shows only while a 3D preview page is active.
                this.render3d.enabled = false;
            }
        }

        private void OnEnable()
        {
            // Both subscriptions are undone in OnDisable; the menu button and the buy and reject
            // events all lead to OnMenuButtonDown.
            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

            FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);

            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

            // Frees the cloned preview materials, which nothing else destroys.
            foreach(Material mat in this.materialInstances)
            {
                GameObject.Destroy(mat);
            }

            this.materialInstances.Clear();
        }

        /// <summary>
        /// Expected to be called once on a freshly shown dialog, because AddDatasheet appends pages
        /// and previews to those already present. Sets the ad that UpdateButtons and
        /// OnMenuButtonDown read later.
        /// </summary>
        public void SetAd(string speakerName, Ad ad)
        {
            this.ad = ad;

            if(speaker != null)
            {
                speaker.text = speakerName;
            }

            if(text != null)
            {
                // Builds a localized text of the form text, blank line, ad title, blank line,
                // second text and the price followed by "$".
                string str = string.Format("{0}\n\n{1}\n\n {2} {3}$", I18nExtension.i18n("dialog.ad_buy1.text"), ad.Title, I18nExtension.i18n("dialog.ad_buy1.text2"), ad.price);
                text.text = I18nExtension.unescape(str);
            }

            // All components are built first so every datasheet is added before the first page is
            // shown.
            List<VComp> vcomps = new List<VComp>();

            if(ad.blueprints.Length > 0)
            {
                foreach(string bp in ad.blueprints)
                {
                    VComp vcomp = VFactory.Instance.LoadFromBlueprint(bp);
                    vcomp.Modifier = ad.modifier;
                    vcomps.Add(vcomp);
                }
            }

            if(ad.items.Length > 0)
            {
                foreach(string item in ad.items)
                {
                    // Items are created from the ad's model, item name and brand, and get the same
                    // modifier as blueprint parts.
                    VComp vcomp = VFactory.Instance.CreatePart(ad.model.ToString(), item, ad.brand);
                    vcomp.Modifier = ad.modifier;
                    vcomps.Add(vcomp);
                }
            }

            foreach(VComp vcomp in vcomps)
            {
                this.AddDatasheet(vcomp);
            }

            // Setting page 0 after all datasheets exist shows the first datasheet and its preview
            // and sizes the paging controls to the page count.
            this.ActivePage = 0;

            // Clean up
            foreach(VComp vcomp in vcomps)
            {
                // Components are destroyed only after AddDatasheet has moved their preview objects
                // under this dialog's mounts.
                VFactory.Instance.DestroyPart(vcomp, true);
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            switch(eventName)
            {
                // A change of the ad's favorite flag only needs the favorite icons refreshed.
                case "answer_favorite":
                    {
                        UpdateButtons();
                        break;
                    }

                case "dialognewspaperpart_buy":
                    {
                        // The answer event is raised before closing, because closing also raises
                        // the dialog-closed event.
                        GM.Instance.Event(GameEventType.UI, "answer_buy_ad", "", 0);

                        this.OnMenuButtonDown();
                        break;
                    }

                case "dialognewspaperpart_reject":
                    {
                        GM.Instance.Event(GameEventType.UI, "answer_reject_ad", "", 0);

                        this.OnMenuButtonDown();
                        break;
                    }
            }
        }

        /// <summary>
        /// Shows the favorite icon that matches the ad's flag, or the off icon when no ad is set.
        /// Shows the paging controls only for more than one datasheet.
        /// </summary>
        private void UpdateButtons()
        {
            if(ad != null)
            {
                if(favoriteOn != null)
                {
                    favoriteOn.enabled = ad.favorite;
                }

                if(favoriteOff != null)
                {
                    favoriteOff.enabled = !ad.favorite;
                }
            }
            else
            {
                favoriteOn.enabled = false;
                favoriteOff.enabled = true;
            }

            if(datasheets.transform.childCount > 1)
            {
                prevButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(true);

                pages.gameObject.SetActive(true);

                // With 3 datasheets on page 0, Prev is disabled, Next is enabled and the counter
                // reads "1 / 3".
                prevButton.interactable = (activePage != 0);
                nextButton.interactable = (activePage != datasheets.transform.childCount - 1);

                pages.text = string.Format("{0} / {1}", activePage + 1, datasheets.transform.childCount);
            }
            else
            {
                prevButton.gameObject.SetActive(false);
                nextButton.gameObject.SetActive(false);

                pages.gameObject.SetActive(false);
            }
        }

        public void Next()
        {
            this.ActivePage++;
        }

        public void Prev()
        {
            this.ActivePage--;
        }

        /// <summary>
        /// Adds one hidden datasheet page for the component and one matching previews entry, which
        /// may be null. Does nothing when no template is set.
        /// </summary>
        private void AddDatasheet(VComp vcomp)
        {
            if(template == null)
            {
                return ;
            }

            GameObject go = Instantiate<GameObject>(template.gameObject);
            // Passing false keeps the template's local layout instead of its world position.
            go.transform.SetParent(datasheets.transform, false);

            // Each text is filled by the name of its child object; texts with other names keep the
            // template's content.
            Text[] texts = go.GetComponentsInChildren<Text>();
            if(texts != null)
            {
                foreach(Text text in texts)
                {
                    if(text.name == "data_name")
                    {
                        text.text = GM.Instance.GetVCompData("name", vcomp);
                    }
                    else if(text.name == "data_type")
                    {
                        text.text = GM.Instance.GetVCompData("id_title", vcomp);
                    }
                    else if(text.name == "data_brand")
                    {
                        text.text = GM.Instance.GetVCompData("brand", vcomp);
                    }
                    else if(text.name == "data_status")
                    {
                        text.text = GM.Instance.GetVCompData("status", vcomp);
                    }
                    else if(text.name == "data_weight")
                    {
                        text.text = GM.Instance.GetVCompData("weight", vcomp);
                    }
                    else if(text.name == "data_productid")
                    {
                        text.text = vcomp.productID;
                    }
                    else if(text.name == "data_description")
                    {
                        text.text = vcomp.GetDetailedInfo(I18nExtension.i18n("vcomp.info." + vcomp.Id.ToString()));
                    }
                    else if(text.name == "data_installedparts")
                    {
                        string installedparts = "";

                        foreach(VComp installedpart in vcomp.Parts)
                        {
                            // Lists the parts under this component, skipping the component itself
                            // (same serial) and entries of type None or Oil, joined with ", ".
                            if(installedpart.serial != vcomp.serial &&
                                installedpart.Id != VComponent.None &&
                                installedpart.Id != VComponent.Oil)
                            {
                                if(installedparts.Length > 0)
                                {
                                    installedparts += ", ";
                                }

                                installedparts += GM.Instance.GetVCompData("name", installedpart);
                            }
                        }

                        // Shows "-" when no other part qualifies.
                        if(installedparts.Length <= 0)
                        {
                            installedparts = "-";
                        }

                        text.text = installedparts;
                    }
                }
            }

            RectTransform[] mounts = this.previews2dMount.GetComponentsInChildren<RectTransform>();
            if(mounts != null)
            {
                // A dashboard shows its 2D graphic in the mount named "DashMount".
                if(vcomp.Id == VComponent.Dashboard)
                {
                    Dashboard dash = (Dashboard)vcomp;
                    if(dash.gfx2d != null)
                    {
                        foreach(RectTransform mount in mounts)
                        {
                            if(mount.name == "DashMount")
                            {
                                dash.gfx2d.transform.SetParent(mount.transform, false);

                                // Scales the graphic down to fit 256 units wide but never up:
                                // width 512 gives 0.5, width 128 gives 2, which is capped at 1.
                                float scale = 256.0f / dash.gfx2d.sizeDelta.x;
                                if(scale > 1)
                                {
                                    scale = 1;
                                }

                                dash.gfx2d.localScale = new Vector2(scale, scale);
                                // The preview stays hidden until the ActivePage setter shows its
                                // page.
                                dash.gfx2d.gameObject.SetActive(false);

                                this.previews.Add(dash.gfx2d.gameObject);
                            }
                        }
                    }
                }
                else if(vcomp.Id == VComponent.RpmGauge ||
                    vcomp.Id == VComponent.Speedometer ||
                    vcomp.Id == VComponent.WaterTempGauge ||
                    vcomp.Id == VComponent.OilTempGauge ||
                    vcomp.Id == VComponent.FuelLevelGauge ||
                    vcomp.Id == VComponent.BatteryChargeGauge ||
                    vcomp.Id == VComponent.BatteryLevelGauge ||
                    vcomp.Id == VComponent.ClockGauge ||
                    vcomp.Id == VComponent.BoostGauge ||
                    vcomp.Id == VComponent.TireTempGauge ||
                    vcomp.Id == VComponent.MultiGauge)
                {
                    // Each of the listed gauge types shows its 2D graphic in the mount named
                    // "GaugeMount", scaled in the same way as the dashboard.
                    Instrument instr = (Instrument)vcomp;
                    if(instr.gfx2d != null)
                    {
                        foreach(RectTransform mount in mounts)
                        {
                            if(mount.name == "GaugeMount")
                            {
                                instr.gfx2d.transform.SetParent(mount.transform, false);

                                float scale = 256.0f / instr.gfx2d.sizeDelta.x;
                                if(scale > 1)
                                {
                                    scale = 1;
                                }

                                instr.gfx2d.localScale = new Vector2(scale, scale);
                                instr.gfx2d.gameObject.SetActive(false);

                                this.previews.Add(instr.gfx2d.gameObject);
                            }
                        }
                    }
                }
                else
                {
                    // Paintable parts set up their paint material before their 3D model is moved
                    // out.
                    if(vcomp is VCompPaintable)
                    {
                        ((VCompPaintable)vcomp).InitPaintMaterial();
                    }

                    // The component's child named "3D" is moved into the 3D preview mount;
                    // components without it get no preview here.
                    Transform prefab = VFactory.FindChild(vcomp.transform, "3D");

                    if(prefab != null)
                    {
                        prefab.SetParent(previews3dMount, false);

                        // Move prefab to Newspaper layer
                        SetLayerRecursively(prefab.gameObject, LayerMask.NameToLayer("Newspaper"));

                        // When the component has a "PhotoTransform" child, its local position,
                        // rotation and scale place the model in the mount.
                        Transform photo = VFactory.FindChild(vcomp.transform, "PhotoTransform");
                        if(photo != null)
                        {
                            prefab.localPosition = photo.localPosition;
                            prefab.localRotation = photo.localRotation;
                            prefab.localScale = photo.localScale;
                        }

                        // Setup pose
                        vcomp.SetPhotoPose(prefab);

                        prefab.gameObject.SetActive(false);

                        this.previews.Add(prefab.gameObject);

                        // Clone material from renderers
                        MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>();
                        // Each renderer gets its own copy of its material, so changes to the
                        // preview leave the shared material untouched. The copies are freed in
                        // OnDisable.
                        foreach(MeshRenderer renderer in renderers)
                        {
                            if(renderer.sharedMaterial != null)
                            {
                                Material material = new Material(renderer.sharedMaterial);
                                this.materialInstances.Add(material);
                                renderer.sharedMaterial = material;
                            }
                        }
                    }
                }

                // The datasheet is already parented, so childCount includes it; a null pads the
                // list when no preview was added, keeping previews aligned with datasheets.
                if(previews.Count < datasheets.transform.childCount)
                {
                    previews.Add(null);
                }
            }

            // Hidden until the ActivePage setter selects this page.
            go.SetActive(false);
        }

        /// <summary>
        /// Sets the layer on the object and on every descendant, depth first.
        /// </summary>
        private void SetLayerRecursively(GameObject obj, int newLayer)
        {
            obj.layer = newLayer;
            foreach(Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject, newLayer);
            }
        }

        /// <summary>
        /// Closes the dialog: it hands focus back, removes the hints, destroys this UI by its
        /// object name and raises the closed event with the ad's id, so SetAd must have been called
        /// first.
        /// </summary>
        private void OnMenuButtonDown()
        {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);

            FocusManager.Instance.RemoveHints();

            GM.Instance.DestroyUI(this.name);

            GM.Instance.Event(GameEventType.UI, "car_ad_dialog_closed", this.ad.id, 0);            
        }

        // IFocusHandler implementation
        public FindFocusResult FindFocus(bool force)
        {
            // Focus goes to the first child button named "Btn_Buy"; the force flag is not used,
            // and the result is FAIL when no such button exists.
            Button[] buttons = this.transform.GetComponentsInChildren<Button>();
            foreach(Button button in buttons)
            {
                if(button.name == "Btn_Buy")
                {
                    FocusManager.Instance.SetFocus(button.gameObject);
                    return FindFocusResult.SUCCESS;
                }
            }

            return FindFocusResult.FAIL;
        }

        public void EnableInteraction()
        {
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            // A button belongs to this dialog only when its nearest parent CanvasGroup is the
            // group cached in Awake.
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg != null && this.HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return cg != null && this.HasCanvasGroup(cg);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return this.canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return this.transform;
        }
    }
}
