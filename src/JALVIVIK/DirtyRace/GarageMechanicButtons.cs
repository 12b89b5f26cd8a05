/*
 * Drives the garage mechanic panel, which picks a mount on the car's frame (the root) and then
 * either the part on it or one of that part's own mounts (the sub). On enable it joins the active
 * focus layer, places the prev/next shortcut icons, subscribes to GM UI events and reselects the
 * remembered root. SelectRoot always ends by calling SelectSub, which calls ShowSub, so the sub is
 * always derived from the current root. The chosen transforms and install targets live in static
 * GM fields rather than on the component. Root and sub changes are broadcast as
 * mechanic_root_changed and mechanic_sub_changed UI events.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class GarageMechanicButtons : MonoBehaviour, IFocusHandler
    {
        private void Awake()
        {
        }

        private void OnEnable()
        {
            // The canvas group is fetched on every enable, before registration, so
            // Enable/DisableInteraction and HasCanvasGroup can rely on it.
            this.canvasGroup = base.transform.GetComponent<CanvasGroup>();
            // Joins the currently active focus layer rather than opening a layer of its own, as
            // GarageProfile does.
            FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, base.gameObject);
            this.UpdateUI();
            GM.OnUIEvent += this.ProcessUIEvent;
            // Reselects the stored rootIndex, so re-enabling the panel returns to the same root.
            // SelectRoot's wrap-around keeps the index in range if the mount count changed
            // meanwhile.
            this.SelectRoot(this.rootIndex);
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= this.ProcessUIEvent;
        }

        // The repair view: UIPagePrev / UIPageNext step through the car's root parts (the frame's mounts), left and right (the sub
        // button's minus and plus) through the selected part and its mounts; the sub button opens the part's item info, or for an
        // empty mount the storage's parts for it.
        private void ProcessUIEvent(string eventName, string data)
        {
            // Page keys act only while this panel is on the active focus layer, so paging in
            // another panel does not move the root selection.
            if (eventName == "UIKeyCode" && FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
            {
                if (data == UIKeyCodes.UIPageNext.GetString())
                {
                    this.SelectRoot(this.rootIndex + 1);
                }
                else if (data == UIKeyCodes.UIPagePrev.GetString())
                {
                    this.SelectRoot(this.rootIndex - 1);
                }
            }
            else if (eventName == "mechanic_select_sub")
            {
                // Reads the selector's current Value as the sub index, where 0 is the root part
                // itself.
                this.SelectSub(this.subButton.Value);
            }
            else if (eventName == "mechanic_open_sub" && GM.lastMechanicSub != null)
            {
                VComp part = this.PartOn(GM.lastMechanicSub);
                // A part whose Id is VComponent.None counts as empty, the same as a mount with no
                // child.
                if (part != null && part.Id != VComponent.None)
                {
                    GM.Instance.ShowItem(part.serial);
                    return;
                }
                // The mount's parent is the part that owns it. Its serial and the mount's name are
                // stored in GM before ShowItem is called with 0 in place of a part serial.
                GM.installParent = GM.lastMechanicSub.parent.GetComponent<VComp>().serial;
                GM.installMountPoint = GM.lastMechanicSub.name;
                GM.Instance.ShowItem(0);
            }
            else if (eventName == "ComponentRemoved" || eventName == "ComponentInstalled")
            {
                // Installing or removing a part changes what sits on the selected mount, so only
                // the label and condition badge are redrawn; root and sub selection stay put.
                this.ShowSub();
            }
        }

        private void SelectRoot(int index)
        {
            // Without a car, a frame or any mounts the list is empty, rootCount becomes 0 and the
            // early return leaves the previous selection untouched.
            CarLogic car = GM.Instance.Player.car;
            VComp frame = car == null ? null : car.Get("Frame", "Root");
            GameObject[] mounts = frame == null ? new GameObject[0] : frame.GetMountPoints(false);
            this.rootCount = mounts.Length;
            if (this.rootCount == 0)
            {
                return;
            }
            // The C# remainder keeps the sign of the dividend, hence adding rootCount before the
            // second modulo. With 4 mounts, index -1 becomes (-1 + 4) % 4 = 3 and index 4 becomes
            // 0.
            this.rootIndex = (index % this.rootCount + this.rootCount) % this.rootCount;
            GM.lastMechanicRoot = mounts[this.rootIndex].transform;
            VComp part = this.PartOn(GM.lastMechanicRoot);
            // An empty mount is labelled with its own name; otherwise the part's name is looked up
            // through GM.
            this.rootLabel.text = part == null || part.Id == VComponent.None ? GM.lastMechanicRoot.name : GM.Instance.GetVCompData("name", part);
            this.subButton.Min = 0;
            // Max equals the number of mounts on the root part, so the selector covers 0 to Max.
            // With 3 mounts, values 1 to 3 map to mounts 0 to 2 in SelectSub.
            this.subButton.Max = part == null ? 0 : part.GetMountPoints(false).Length;
            this.subButton.Value = 0;
            // This event is raised before SelectSub, so mechanic_root_changed always precedes the
            // matching mechanic_sub_changed.
            GM.Instance.Event(GameEventType.UI, "mechanic_root_changed", GM.lastMechanicRoot.name);
            this.SelectSub(0);
        }

        // Sub 0 is the root part itself, the others its mounts.
        private void SelectSub(int index)
        {
            VComp part = this.PartOn(GM.lastMechanicRoot);
            // Index n above 0 selects mount n - 1 of the root part; index 2 picks mounts[1]. If
            // the root mount is empty, every index falls back to the root mount itself.
            GM.lastMechanicSub = index == 0 || part == null ? GM.lastMechanicRoot : part.GetMountPoints(false)[index - 1].transform;
            this.ShowSub();
            GM.Instance.Event(GameEventType.UI, "mechanic_sub_changed", GM.lastMechanicSub.name);
        }

        private void ShowSub()
        {
            VComp part = this.PartOn(GM.lastMechanicSub);
            bool empty = part == null || part.Id == VComponent.None;
            this.subButton.DisplayedValue = empty ? GM.lastMechanicSub.name : GM.Instance.GetVCompData("name", part);
            float condition = empty ? 0f : part.Modifier;
            // Modifier is the 0 to 1 interpolation factor: 0.756 gives a colour about three
            // quarters of the way from red to green and the label "76%". An empty mount shows red
            // and "0%".
            this.SetConditionBadge(Color.Lerp(Color.red, Color.green, condition), condition * 100f);
        }

        // The part a mount holds: its first child.
        private VComp PartOn(Transform mount)
        {
            // Only the first child is treated as the installed part; a mount with no children
            // holds nothing.
            return mount.childCount == 0 ? null : mount.GetChild(0).GetComponent<VComp>();
        }

        private void Update()
        {
            // Hints are managed only while this panel is on the active layer. They are shown while
            // the sub button has focus and removed on every other frame.
            if (this.subButton != null && FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
            {
                if (FocusManager.Instance.GetFocusedItem() == this.subButton.gameObject)
                {
                    FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Vertical, HintID.MechanicButton, new Vector2(0f, 90f), new Hint[]
                    {
                        new Hint("common.hint.next_prev_part", "LeftRight", Array.Empty<string>()),
                        new Hint("common.hint.next_prev_root", "UIPageNext", new string[]
                        {
                            "UIPagePrev"
                        })
                    });
                    return;
                }
                FocusManager.Instance.RemoveHints();
            }
        }

        private void UpdateUI()
        {
            Hint[] hints = new Hint[]
            {
            new Hint("common.hint.prev_next", "UIPagePrev", new string[]
            {
                "UIPageNext"
            })
            };
            hints = FocusManager.Instance.TransferHints(hints);
            // The first and second actions of the transferred hint each get a shortcut icon,
            // placed under anchorPrev and anchorNext respectively.
            RectTransform button = FocusManager.Instance.GetButton(hints[0].actions[0], this.shortcutColor);
            if (button != null)
            {
                // Old icons are destroyed first so that repeated enables do not stack copies under
                // the anchor.
                foreach (object prevChild in this.anchorPrev.transform)
                {
                    UnityEngine.Object.Destroy(((Transform)prevChild).gameObject);
                }
                button.transform.SetParent(this.anchorPrev);
                // Centre pivot and anchors with zero position and unit scale put the icon in the
                // middle of its anchor.
                button.pivot = Vector2.one / 2f;
                button.anchorMax = Vector2.one / 2f;
                button.anchorMin = Vector2.one / 2f;
                button.localScale = Vector3.one;
                button.anchoredPosition = Vector2.zero;
            }
            RectTransform button2 = FocusManager.Instance.GetButton(hints[0].actions[1], this.shortcutColor);
            if (button2 != null)
            {
                foreach (object nextChild in this.anchorNext.transform)
                {
                    UnityEngine.Object.Destroy(((Transform)nextChild).gameObject);
                }
                button2.transform.SetParent(this.anchorNext);
                button2.pivot = Vector2.one / 2f;
                button2.anchorMax = Vector2.one / 2f;
                button2.anchorMin = Vector2.one / 2f;
                button2.localScale = Vector3.one;
                button2.anchoredPosition = Vector2.zero;
            }
        }

        public void SetConditionBadge(Color color, float percent)
        {
            this.conditionBadge.color = color;
            // F0 rounds to a whole number, so 75.6 shows as "76%".
            this.conditionLabel.text = String.Format("{0:F0}%", percent);
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Fails when the panel's own object is inactive or has no sub button; otherwise the
            // sub button receives focus.
            if (!base.gameObject.activeSelf || this.subButton == null)
            {
                return FindFocusResult.FAIL;
            }
            FocusManager.Instance.SetFocus(this.subButton.gameObject);
            return FindFocusResult.SUCCESS;
        }

        public void EnableInteraction()
        {
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
        }

        public bool HasButton(UnityEngine.UI.Button button)
        {
            CanvasGroup componentInParent = button.gameObject.GetComponentInParent<CanvasGroup>();
            // Only the nearest CanvasGroup above the button is compared, so a button inside a
            // nested group does not count as belonging to this panel.
            return !(componentInParent == null) && this.HasCanvasGroup(componentInParent);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup componentInParent = obj.GetComponentInParent<CanvasGroup>();
            return !(componentInParent == null) && this.HasCanvasGroup(componentInParent);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return this.canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return base.transform;
        }

        /// <summary>
        /// Not serialized by Unity, so both values start at 0 when the object loads and are kept
        /// only while it lives.
        /// </summary>
        [NonSerialized]
        public int rootIndex;

        [NonSerialized]
        public int rootCount;

        public Text rootLabel;

        public SelectorButton subButton;

        public Image conditionBadge;

        public Text conditionLabel;

        public Color shortcutColor;

        public Transform anchorPrev;

        public Transform anchorNext;

        private CanvasGroup canvasGroup;
    }
}
