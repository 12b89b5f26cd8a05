/*
 * Shows the current job's customer, car, problem and the player's balance in the panel that Job
 * spawns and fills. The balance refreshes whenever GM raises a "Balance" game event. While
 * enabled, the panel subscribes to GM events and joins FocusManager's active layer, and it answers
 * focus queries by comparing the nearest parent CanvasGroup with its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class JobHeader : MonoBehaviour, IFocusHandler
    {
        public Button helpButton;
        public Text customer;
        public Text car;
        public Text problem;
        public Text balance;

        Driver player;
        CanvasGroup canvasGroup;

        private void Awake()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
            player = GM.Instance.Player;
        }

        void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so a destroyed header leaves no handler
            // registered.
            GM.OnGameEvent += this.ProcessGameEvent;
            player = GM.Instance.Player;            
            this.UpdateBalance();
            FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, gameObject);
        }

        void OnDisable()
        {
            FocusManager.Instance.SubtractCanvasGroupFromActiveLayer(this);
            GM.OnGameEvent -= this.ProcessGameEvent;
        }

        void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "Balance")
            {
                this.UpdateBalance();
            }
        }

        void UpdateBalance()
        {
            // Needs the balance Text assigned in the prefab.
            this.balance.text = I18n.Currency(player.Balance, true);
        }

        public FindFocusResult FindFocus(bool force)
        {            
            // The header offers no focus target of its own.
            return FindFocusResult.UNIMPLEMENTED;
        }

        public void EnableInteraction()
        {            
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {            
            this.canvasGroup.interactable = false;
        }

        /// <summary>
        /// A button belongs to this header only when the nearest CanvasGroup above it is the
        /// header's own, so buttons inside nested groups do not count.
        /// </summary>
        public bool HasButton(Button button)
        {            
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();

            if (cg == null)
                return false;

            return HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {            
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();

            if (cg == null)
                return false;

            return HasCanvasGroup(cg);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {            
            return (this.canvasGroup == cg);
        }

        public Transform GetTransform()
        {            
            return this.transform;
        }        
    }
}
