/*
 * Drives a vehicle's instrument panel. Init looks up the car's fusebox, motor and ignition, reads
 * the 2D instrument mount positions from the children of gfx2d and, for racing dashboards, moves
 * the 3D large instrument mounts onto targets on the body. Update then keeps the powered flag
 * (Current) in step with the dash fuse and the ignition. The DashMode and DashCanvasActive setters
 * build or destroy a separate on-screen HUD: ShowDashboardHUD clones gfx2d into a prefab loaded
 * from Resources, and the None and Mesh modes remove it. GetMount2dPos hands the cached mount
 * positions, offset by origin2d, to callers that place 2D instruments.
 */
namespace JALVIVIK.Vehicle
{
    using UnityEngine;

    public class Dashboard : VComp
    {
        public enum DashboardType
        {
            Street = 0,
            Sport = 1,
            Racing = 2,
        }

        public enum Mode
        {
            None,
            Mesh,
            Canvas,
            All,
        }

        /// <summary>
        /// Relative to screen bottom center
        /// </summary>
        [Tooltip("Relative to screen bottom center")]
        public Vector2 origin2d = Vector2.zero;
        /// <summary>
        /// Cached anchored positions of the named children of gfx2d, filled in by Init. A mount
        /// with no matching child stays at zero.
        /// </summary>
        private Vector2 LargeInstrumentMount1 = Vector2.zero;
        private Vector2 LargeInstrumentMount2 = Vector2.zero;
        private Vector2 SmallInstrumentMount1 = Vector2.zero;
        private Vector2 SmallInstrumentMount2 = Vector2.zero;
        private Vector2 SmallInstrumentMount3 = Vector2.zero;
        private Vector2 SmallInstrumentMount4 = Vector2.zero;
        private Vector2 SmallInstrumentMount5 = Vector2.zero;
        /// <summary>
        /// Resources path prefix; ShowDashboardHUD appends "Dashboard" to it and loads
        /// "Prefabs/UI/Dashboard".
        /// </summary>
        private string uiPrefabs = "Prefabs/UI/";

        public DashboardType type;
        public Canvas canvas;
        public RectTransform gfx2d;
        public GameObject hud = null;

        /// <summary>
        /// Whether the dashboard has power. Init sets it from car.Ignition, and Update then
        /// recomputes it each frame from the dash fuse and ignition.IsOn.
        /// </summary>
        private bool current = false;
        public bool Current => current;

        private Mode dashMode;
        public Mode DashMode
        {
            get { return dashMode; }
            // The visibility logic runs only when the value actually changes. Setting the same
            // mode twice does not rebuild the HUD.
            set { if (dashMode != value) { dashMode = value; SetVisibility(); } }
        }
        private bool dashCanvasActive = false;
        public bool DashCanvasActive
        {
            get { return dashCanvasActive; }
            set
            {
                // As with DashMode, the HUD is built or destroyed only on a real change. A
                // repeated assignment does nothing.
                if (dashCanvasActive != value)
                {
                    dashCanvasActive = value;

                    // The backing field still changes when there is no car, but no HUD is touched.
                    // A later toggle is needed to apply the state.
                    if (!car)
                        return;

                    if (dashCanvasActive == true)
                    {
                        if (gfx2d != null)
                            ShowDashboardHUD();
                    }
                    else
                    {
                        if (hud != null)
                            Destroy(hud, 0f);
                    }
                }
            }
        }

        private Fusebox fusebox;
        private Motor motor;
        private Ignition ignition;

        public override void Init()
        {
            base.Init();

            // If the canvas was active before a re-init, this destroys the existing HUD. If it was
            // already false, the setter does nothing.
            DashCanvasActive = false;

            if (inited)
            {
                // Cars with an interior show the dashboard in cockpit view only; other cars show
                // it in full view.
                visualMode = car.hasInterior ? VMode.Cockpit : VMode.Full;

                fusebox = (Fusebox)car.Get("Fusebox");
                motor = (Motor)car.Get("Motor");
                ignition = (Ignition)car.Get("Ignition");

                // Without a fusebox the dashboard starts unpowered, whatever the ignition state.
                current = fusebox != null ? fusebox.DashFuse && car.Ignition : false;

                // Racing dashboards copy the world pose and local scale of the body's
                // LargeInstrumentTarget1/2 onto their own LargeInstrumentMount1/2, so the gauges
                // sit where the body expects them. Each pair is handled only if both transforms
                // exist.
                if (type == DashboardType.Racing)
                {
                    Body b = (Body)car.Get("Body");
                    if (b != null)
                    {
                        Transform lit1 = b.transform.Find("LargeInstrumentTarget1");
                        Transform lit2 = b.transform.Find("LargeInstrumentTarget2");

                        Transform lim1 = transform.Find("LargeInstrumentMount1");
                        Transform lim2 = transform.Find("LargeInstrumentMount2");

                        if (lit1 != null && lim1 != null)
                        {
                            lim1.position = lit1.position;
                            lim1.rotation = lit1.rotation;
                            lim1.localScale = lit1.localScale;
                        }

                        if (lim2 != null && lit2 != null)
                        {
                            lim2.position = lit2.position;
                            lim2.rotation = lit2.rotation;
                            lim2.localScale = lit2.localScale;
                        }
                    }
                }
            }

            if (canvas != null)
                canvas.gameObject.SetActive(false);

            if (gfx2d != null)
            {
                // Only direct children are scanned. Children with other names are ignored, and rt
                // is read only for a matching name.
                foreach (Transform t in gfx2d.transform)
                {
                    RectTransform rt = t.gameObject.GetComponent<RectTransform>();

                    switch (t.name)
                    {
                        case "LargeInstrumentMount1":
                            LargeInstrumentMount1 = rt.anchoredPosition;
                            break;
                        case "LargeInstrumentMount2":
                            LargeInstrumentMount2 = rt.anchoredPosition;
                            break;
                        case "SmallInstrumentMount1":
                            SmallInstrumentMount1 = rt.anchoredPosition;
                            break;
                        case "SmallInstrumentMount2":
                            SmallInstrumentMount2 = rt.anchoredPosition;
                            break;
                        case "SmallInstrumentMount3":
                            SmallInstrumentMount3 = rt.anchoredPosition;
                            break;
                        case "SmallInstrumentMount4":
                            SmallInstrumentMount4 = rt.anchoredPosition;
                            break;
                        case "SmallInstrumentMount5":
                            SmallInstrumentMount5 = rt.anchoredPosition;
                            break;
                    }
                }
            }

            // A missing fusebox, motor or ignition disables the component. Update then stops
            // before it would read these references.
            if (fusebox == null || motor == null || ignition == null)
            {
                inited = false;
            }
        }

        void Update()
        {
            if (!inited)
                return;

            current = fusebox.DashFuse && ignition.IsOn;

        }

        /// <summary>
        /// Returns the cached anchored position plus origin2d. For example, a mount at (−120, 40)
        /// with origin2d (0, 60) gives (−120, 100). An unknown name returns Vector2.zero with no
        /// origin offset.
        /// </summary>
        public Vector2 GetMount2dPos(string name)
        {
            switch (name)
            {
                case "LargeInstrumentMount1":
                    return LargeInstrumentMount1 + origin2d;
                case "LargeInstrumentMount2":
                    return LargeInstrumentMount2 + origin2d;
                case "SmallInstrumentMount1":
                    return SmallInstrumentMount1 + origin2d;
                case "SmallInstrumentMount2":
                    return SmallInstrumentMount2 + origin2d;
                case "SmallInstrumentMount3":
                    return SmallInstrumentMount3 + origin2d;
                case "SmallInstrumentMount4":
                    return SmallInstrumentMount4 + origin2d;
                case "SmallInstrumentMount5":
                    return SmallInstrumentMount5 + origin2d;
                default:
                    break;
            }

            return Vector2.zero;
        }

        void SetVisibility()
        {
            if(!car)
                return;

            // None and Mesh both remove the on-screen HUD. Canvas and All both rebuild it from
            // gfx2d, so a rebuild always replaces any earlier HUD instead of stacking a second
            // one.
            switch (dashMode)
            {
                case Mode.None:
                    if (hud != null)
                        Destroy(hud, 0f);
                    break;
                case Mode.Canvas:
                    if (gfx2d != null)
                        ShowDashboardHUD();
                    break;
                case Mode.Mesh:
                    if (hud != null)
                        Destroy(hud, 0f);
                    break;
                case Mode.All:
                    if (gfx2d != null)
                        ShowDashboardHUD();
                    break;
                default:
                    break;
            }
        }

        void ShowDashboardHUD()
        {
            // Destroy with zero delay removes the old object at the end of the frame. The field is
            // reassigned right away, so only the new instance is tracked.
            if (hud != null)
                Destroy(hud, 0f);

            hud = Instantiate(Resources.Load<GameObject>(uiPrefabs + "Dashboard"));
            // If the prefab cannot be instantiated, no HUD is built and no visibility event is
            // sent.
            if (hud == null)
                return;

            hud.name = "Dashboard" + car.name;

            if (gfx2d != null)
            {
                // A copy of gfx2d is used so the car's own template stays untouched. The copy is
                // reset to unit scale, anchored at origin2d and given the template's local
                // rotation.
                GameObject go = Instantiate(gfx2d.gameObject, Vector3.zero, Quaternion.identity);
                if (go)
                {
                    go.transform.SetParent(hud.transform);
                    go.GetComponent<RectTransform>().localScale = Vector3.one;
                    go.GetComponent<RectTransform>().anchoredPosition = origin2d;
                    go.GetComponent<RectTransform>().localRotation = gfx2d.localRotation;

                    go.SetActive(true);

                    // Other vehicle components are notified only after the 2D gauges are in place.
                    car.Event(UpdateCommand.DashboardVisibilityChanged, 0, 0, VComponent.All, SubSystem.None);
                }
            }
        }

        public override void SetProp(VProp newProp)
        {
            // Any exception thrown by the base property setter is swallowed, so a bad property
            // leaves the dashboard unchanged instead of stopping the caller.
            try
            {
                base.SetProp(newProp);
            }
            catch (System.Exception)
            {
                return;
            }
        }

        public override VProp GetProp()
        {
            return base.GetProp();
        }
    }
}
