/*
 * Builds a repair list for the player's car each time the object is enabled, and tears it down
 * when it is disabled. OnEnable creates a fresh container, adds a row for each part with a repair
 * cost and an "empty" row for each free mount point of the frame root, then shows the summed cost.
 * Both row builders share nextRawPosition to stack rows downward. OnSelectItem reads the clicked
 * row's object name, either a part serial or a mount point name, to choose what GM shows next.
 */
using UnityEngine;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class NotepadStatusFixlist : MonoBehaviour
    {
        /// <summary>
        /// Cloned for each part row; its anchoredPosition is the origin every part row is offset
        /// from.
        /// </summary>
        public GameObject itemTemplate;
        /// <summary>
        /// Cloned for each free mount point row and positioned the same way from its own
        /// anchoredPosition.
        /// </summary>
        public GameObject emptyTemplate;

        public Text totalText;
        public RectTransform firstRow;

        public Color activeColor = Color.clear;
        public Color inactiveColor = Color.clear;

        GameObject container;
        /// <summary>
        /// Vertical offset for the next row; Clear resets it to zero and each added row lowers it.
        /// </summary>
        float nextRawPosition;

        void Awake()
        {
        }

        void OnEnable()
        {
            // With no car there is nothing to list, so the notepad shows a message and switches
            // itself off, which also runs OnDisable.
            if (GM.Instance.Player.car == null)
            {
                GM.Instance.Message("message.select_and_check_a_car_before_fixing_it", 0);
                gameObject.SetActive(false);
                return;
            }

            // Removes any list left from an earlier enable, so rows are not duplicated and offsets
            // start from zero again.
            Clear();

            // The car's state: each part that needs fixing, each empty mount point of the frame (where OnSelectItem installs),
            // and what fixing costs.
            container = GM.Instance.CreateUIObject("List", gameObject);
            float total = 0f;
            VComp frame_root = GM.Instance.Player.car.Get("Frame", "Root");
            foreach (VComp comp in GM.Instance.Player.car.parts)
            {
                if (comp.RepairCost > 0f)
                {
                    AddRow(comp);
                    total += comp.RepairCost;
                }
                // Only the frame root contributes empty mount points; it still gets its own repair
                // row above if it has a cost.
                if (comp != frame_root)
                {
                    continue;
                }
                foreach (GameObject mount in comp.GetMountPoints(true))
                {
                    AddEmptyRaw(mount.name);
                }
            }
            // Sums only the listed parts' repair costs, e.g. costs 120 and 30 give 150.
            totalText.text = I18n.Currency(total);
        }

        void OnDisable()
        {
            Clear();
        }

        /// <summary>
        /// The row's object name is the mount point name, which OnSelectItem recognises by the text
        /// "Mount".
        /// </summary>
        private void AddEmptyRaw(string mp)
        {
            GameObject newRaw = Instantiate(emptyTemplate);
            if (newRaw != null)
            {
                newRaw.transform.SetParent(container.transform, false);
                newRaw.name = mp;

                RectTransform rt = newRaw.GetComponent<RectTransform>();
                rt.anchoredPosition = emptyTemplate.GetComponent<RectTransform>().anchoredPosition
                    + new Vector2(0, nextRawPosition);
                // Each row moves the next one down by half its own height: with rows 40 high,
                // offsets run 0, -20, -40.
                nextRawPosition = nextRawPosition - rt.rect.height / 2;

                Text[] listOfText = newRaw.GetComponentsInChildren<Text>();
                foreach (Text text in listOfText)
                {
                    // id
                    if (text.name == "TypeLabel")
                    {
                        // Shows the mount point name without its last five characters; a name
                        // shorter than five characters makes Remove throw.
                        text.text = mp.Remove(mp.Length - 5);
                    }

                    else if (text.name == "ItemLabel")
                    {
                        text.text = "empty";
                    }
                }

                newRaw.SetActive(true);
            }
        }

        /// <summary>
        /// Needs the container built in OnEnable. The row is named after the part's serial so
        /// OnSelectItem can parse it back.
        /// </summary>
        public void AddRow(VComp comp)
        {
                GameObject newRaw = Instantiate(itemTemplate);
                if (newRaw != null)
                {
                    newRaw.transform.SetParent(container.transform, false);
                    newRaw.name = comp.serial.ToString();

                    RectTransform rt = newRaw.GetComponent<RectTransform>();
                    rt.anchoredPosition = itemTemplate.GetComponent<RectTransform>().anchoredPosition
                        + new Vector2(0, nextRawPosition);
                    nextRawPosition = nextRawPosition - rt.rect.height / 2;

                    Text[] listOfText = newRaw.GetComponentsInChildren<Text>();
                    foreach (Text text in listOfText)
                    {
                        //id
                        if (text.name == "TypeLabel")
                        {
                            text.text = GM.Instance.GetVCompData("id", comp);
                        }
                        //name
                        else if (text.name == "ItemLabel")
                        {
                            text.text = GM.Instance.GetVCompData("name", comp);
                        }
                        //status
                        else if (text.name == "StatusLabel")
                        {
                            text.text = GM.Instance.GetVCompData("status", comp);
                        }
                        //brand
                        else if (text.name == "BrandLabel")
                        {
                            text.text = GM.Instance.GetVCompData("brand", comp);
                        }
                    }

                    newRaw.SetActive(true);
                }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the old container can still exist
        /// briefly after this returns.
        /// </summary>
        private void Clear()
        {
            nextRawPosition = 0;

            if (container != null)
            {
                Destroy(container);
                container = null;
            }
        }


        public void HideNotepad()
        {
            GM.Instance.HideWindow(this.name);
        }

        public void OnSelectItem()
        {
            // The clicked row must be the currently selected object, and its name decides the
            // branch.
            string item_name = EventSystem.current.currentSelectedGameObject.name;

            if (item_name.Contains("Mount"))
            {
                if (GM.Instance.Player.car != null)
                {
                    VComp frame_root = GM.Instance.Player.car.Get("Frame", "Root");
                    if (frame_root != null)
                    {
                        // Records where a new part should be installed before opening the item
                        // view with serial 0; if the frame root is missing, the earlier install
                        // target stays as it was.
                        GM.installParent = frame_root.serial;
                        GM.installMountPoint = item_name;
                    }

                    GM.Instance.ShowItem(0);
                }
            }
            else
            {
                // Part rows are named by serial, so any name without "Mount" must be an integer or
                // Parse throws.
                int serial = int.Parse(item_name);

                GM.Instance.ShowItem(serial);
            }

        }
    }
}
