/*
 * A cart quantity control. Its minus and plus buttons, and UIPrev/UINext input while focused, send
 * remove and add cart events for productID rather than changing the count directly. The count
 * itself is set through Value, which stays inside Min..Max and disables a button at each end.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CartItemButton : Selectable
    {
        public string productID = "";

        [Header("Required Components")]
        [SerializeField]
        private Button minus;

        [SerializeField]
        private Button plus;

        private int value;

        private int minValue;

        private int maxValue = 999;

        public int Value {
            get => this.value;
            set
            {
                // Setting Value clamps it and refreshes both buttons. For example, with Min 0 and
                // Max 999, setting 1200 stores 999 and disables plus. The minus and plus buttons
                // must be assigned.
                this.value = Mathf.Clamp(value, Min, Max);
                minus.interactable = this.value != Min;
                plus.interactable = this.value != Max;
            }
        }

        public int Min
        {
            get => this.minValue;
            set
            {
                this.minValue = value;
                // Raising Min above the value, or lowering Max below it, drags Value along and
                // refreshes the buttons. Otherwise the button states wait until Value is next set.
                if (value > this.value) Value = value;
            }
        }

        public int Max
        {
            get => maxValue;
            set
            {
                this.maxValue = value;
                if (value < this.value) Value = value;
            }
        }

        protected override void Start()
        {
            minus.onClick.AddListener(this.Minus);
            plus.onClick.AddListener(this.Plus);
        }

        void Update()
        {
            if (Application.isPlaying && PlayerController.playerInput != null)
            {
                // Next and prev presses count only when FocusManager's focused item is this
                // object, so other cart rows ignore the same press.
                if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UINext.GetString()) && FocusManager.Instance.GetFocusedItem() == this.gameObject)
                {
                    Plus();
                }

                if (PlayerController.playerInput.GetButtonDown(UIKeyCodes.UIPrev.GetString()) && FocusManager.Instance.GetFocusedItem() == this.gameObject)
                {
                    Minus();
                }
            }
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // If SpriteSwap is used
            if (this.transition == Transition.SpriteSwap)
            {
                if (this.currentSelectionState == SelectionState.Selected)
                {
                    this.image.overrideSprite = this.spriteState.pressedSprite;
                }
            }

            base.DoStateTransition(state, instant);
        }

        private void Minus()
        {
            GM.Instance.Event(GameEventType.UI, "remove_from_shoppingcart", this.productID, 0);
        }

        private void Plus()
        {
            GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", this.productID, 0);
        }
    }
}
