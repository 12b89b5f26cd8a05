/*
 * Runs the add-on store menu for three downloadable packs, "turbo", "convertible" and "vision". On
 * enable it subscribes to GM UI events, draws each pack's state from DLCManager, registers a
 * menu-button handler, raises GM's menu reference count, and registers itself with FocusManager as
 * a focus layer. OnDisable undoes the event subscription, the handler and the count. The focus
 * layer and the hints are removed in OnMenuButtonDown, which also sends the "Hide" "Store" UI
 * event. It also implements IFocusHandler, so FocusManager can ask it for a first focus target and
 * check whether a control belongs to this store.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
    public class Store : MonoBehaviour, IFocusHandler
    {
        public Button turboButton;
        public Image turboDownloaded;
        public GameObject turboDownload;
        public Text turboVersion;
        public Image turboWarning;
        
        public Button convertibleButton;
        public Image convertibleDownloaded;
        public GameObject convertibleDownload;
        public Text convertibleVersion;
        public Image convertibleWarning;
        
        public Button visionButton;
        public Image visionDownloaded;
        public GameObject visionDownload;
        public Text visionVersion;
        public Image visionWarning;
        
        public Text version;
        
        /// <summary>
        /// The store's own CanvasGroup: it switches interaction on and off and is the group that
        /// HasButton and HasObject test against.
        /// </summary>
        private CanvasGroup canvasGroup;

        void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            RefreshUI();
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount++;
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.FindFocus(null);
        }
        
        /// <summary>
        /// For each pack, the downloaded icon shows only if the pack is purchased and compatible,
        /// the version text only if it is purchased, and the warning only if it is purchased but
        /// incompatible. For example, a purchased but incompatible pack shows its version and the
        /// warning, but no downloaded icon. The download indicator follows IsDownloading on its
        /// own.
        /// </summary>
        private void RefreshUI()
        {
            bool purchased = DLCManager.Instance.IsPurchased("turbo");
            bool compatible = DLCManager.Instance.IsCompatible("turbo");

            turboDownloaded.enabled = purchased && compatible;
            turboVersion.enabled = purchased;
            
            if (purchased)
            {
                turboVersion.text = DLCManager.Instance.GetVersion("turbo");
            }
            
            turboWarning.enabled = purchased && !compatible;
            
            purchased = DLCManager.Instance.IsPurchased("convertible");
            compatible = DLCManager.Instance.IsCompatible("convertible");

            convertibleDownloaded.enabled = purchased && compatible;
            convertibleVersion.enabled = purchased;
            
            if (purchased)
            {
                convertibleVersion.text = DLCManager.Instance.GetVersion("convertible");
            }
            
            convertibleWarning.enabled = purchased && !compatible;
            
            purchased = DLCManager.Instance.IsPurchased("vision");
            compatible = DLCManager.Instance.IsCompatible("vision");

            visionDownloaded.enabled = purchased && compatible;
            visionVersion.enabled = purchased;
            
            if (purchased)
            {
                visionVersion.text = DLCManager.Instance.GetVersion("vision");
            }
            
            visionWarning.enabled = purchased && !compatible;

            turboDownload.SetActive(DLCManager.Instance.IsDownloading("turbo"));
            convertibleDownload.SetActive(DLCManager.Instance.IsDownloading("convertible"));
            visionDownload.SetActive(DLCManager.Instance.IsDownloading("vision"));
            
            // With all three packs owned there is nothing left to buy, so only the Cancel hint is
            // shown; otherwise the Submit/Cancel hint is shown.
            if(DLCManager.Instance.IsPurchased("turbo") && DLCManager.Instance.IsPurchased("convertible") && DLCManager.Instance.IsPurchased("vision"))
            {
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Cancel);
            }
            else
            {
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
            }        
            
            version.text = string.Format("Revhead {0}", GM.VersionNumber);
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount--;
        }
        
        private void OnMenuButtonDown()
        {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.RemoveHints();
            GM.Instance.Event(GameEventType.UI, "Hide", "Store");
        }

        /// <summary>
        /// "buy_dlc" carries a pack id in data and starts a purchase only if that pack isn't owned
        /// yet. "refresh_store_ui" redraws the pack states, and "store_close" closes the store the
        /// same way the menu button does.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "buy_dlc":
                    if (!DLCManager.Instance.IsPurchased(data))
                    {
                        DLCManager.Instance.Purchase(data);
                    }
                break;
                
                case "refresh_store_ui":
                    RefreshUI();
                break;
                
                case "store_close":
                    OnMenuButtonDown();
                    break;
            }
        }

        /// <summary>
        /// Focuses the first child Button, in hierarchy order, whose navigation mode isn't None and
        /// whose own GameObject is active, and reports FAIL if none qualifies.
        /// </summary>
        public FindFocusResult FindFocus(bool force)
        {
            Button[] buttons = GetComponentsInChildren<Button>();

            foreach (Button button in buttons)
            {
                if (button.navigation.mode != Navigation.Mode.None && button.gameObject.activeSelf)
                {
                    FocusManager.Instance.SetFocus(button.gameObject);
                    return FindFocusResult.SUCCESS;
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
        /// A button belongs to this store only if the nearest CanvasGroup on it or above it is the
        /// store's own group, so a button under a nested CanvasGroup does not count.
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
