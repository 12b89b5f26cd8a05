using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Selector / submit button that raises a game event on submit.
    /// It also exposes functions you can use to increment, decrement,
    /// and get/set the displayed value of the button.
    ///
    /// It's mostly just a basic subclass of Selectable with the left and right arrows changed into a button.
    /// </summary>
    public class SelectorButton : Selectable, ISubmitHandler
    {
        /// <summary>
        /// Automatically wrap values around with the min / max as bounds?
        /// </summary>
        public bool endless = false;

        /// <summary>
        /// The value that is being displayed to the user.
        /// </summary>
        [SerializeField]
        private LocalizedText displayedValue;

        [Header("LeftButton")]
        /// <summary>
        /// The minus (left) button.
        /// </summary>
        [SerializeField]
        private Button minus = null;

        public GameEventType minusEventType;
        public string minusEvent;

        [Header("RightButton")]
        /// <summary>
        /// The plus (right) button.
        /// </summary>
        [SerializeField]
        private Button plus = null;

        public GameEventType plusEventType;
        public string plusEvent;

        [Header("Submit")]
        public GameEventType submitEventType;
        public string submitEvent;

        /// <summary>
        /// The RecTransform for this button. It is sometimes useful to be able to reference this.
        /// </summary>
        public RectTransform rectTransform
        {
            get
            {
                // ReferenceEquals bypasses Unity's overloaded null check, so GetComponent runs
                // only until the field is first filled.
                if (ReferenceEquals(m_RectTransform, null)) {
                    m_RectTransform = GetComponent<RectTransform>();
                }
                return m_RectTransform;
            }
        }

        /// <summary>
        /// The value that is being displayed to the user.
        /// </summary>
        public string DisplayedValue
        {
            set
            {
                displayedValue.text = value;
            }
            get
            {
                return displayedValue.text;
            }
        }

        /// <summary>
        /// The value that this button represents. Will Clamp between Min and Max, or wrap if you set the appropriate setting.
        /// </summary>
        public int Value
        {
            // Requires both minus and plus to be assigned, since every set updates them.
            set
            {
                if (endless)
                {
                    // Wraps a single step to the opposite bound. With Min 0 and Max 3, both -1 and
                    // -5 become 3.
                    if (value < Min) value = Max;
                    else if (value > Max) value = Min;

                    this.value = value;

                    minus.interactable = true;
                    plus.interactable = true;
                }
                else
                {
                    // When not endless, the button for a reached bound is disabled.
                    this.value = Mathf.Clamp(value, Min, Max);

                    // Set appropriate interactability of the buttons
                    minus.interactable = this.value != Min;
                    plus.interactable = this.value != Max;
                }
            }
            get
            {
                return value;
            }
        }

        /// <summary>
        /// The minimum value. If the button is currently at or below this, the left button will be uninteractable.
        /// If the button is higher than this value when this property is set, then this button will be set to this value.
        /// </summary>
        public int Min
        {
            set
            {
                // Stored before assigning Value, so the clamp in Value already uses the new bound.
                minValue = value;
                // Only a rise above the current value moves it. Lowering Min leaves Value
                // unchanged.
                if (value > this.value)
                {
                    Value = value;
                }
            }
            get
            {
                return minValue;
            }
        }

        /// <summary>
        /// The maximum value. If the button is currently at or above this, the right button will be uninteractable
        /// If the button is lower than this value when this property is set, then this button will be set to this value.
        /// </summary>
        public int Max
        {
            set
            {
                maxValue = value;
                // Only a drop below the current value moves it. Raising Max leaves Value
                // unchanged.
                if (value < this.value)
                {
                    Value = value;
                }
            }
            get
            {
                return maxValue;
            }
        }

        protected override void Start()
        {
            if (minus != null)
            {
                minus.onClick.AddListener(Minus);
            }

            if (plus != null)
            {
                plus.onClick.AddListener(Plus);
            }
        }

        public override void OnMove(AxisEventData eventData)
        {
            // While selected, left and right submit the minus and plus buttons instead of moving
            // focus. The returns skip base navigation. Other directions, or an unselected state,
            // navigate normally.
            if(currentSelectionState == SelectionState.Selected)
            {
                switch (eventData.moveDir)
                {
                    case MoveDirection.Left:
                        ExecuteEvents.Execute(minus.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                        return;

                    case MoveDirection.Right:
                        ExecuteEvents.Execute(plus.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                        return;
                }
            }

            base.OnMove(eventData);
        }

        /// <summary>
        /// Event triggered at the end of a Submit event on this button (for the Enter / Space keys).
        /// This triggers the passed event in SelectorButton.
        /// </summary>
        /// <param name="eventData"></param>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;

            // The submit event is raised only when a name is set.
            if (!string.IsNullOrEmpty(submitEvent))
                GM.Instance.Event(submitEventType, submitEvent, "", 0f);

            // Shows the pressed state. OnFinishSubmit restores the current state after the fade.
            DoStateTransition(SelectionState.Pressed, false);
            StartCoroutine(OnFinishSubmit());
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            // A pointer press submits at once, without waiting for release.
            OnSubmit(eventData);
        }

        private IEnumerator OnFinishSubmit()
        {
            // Unscaled time, so the restore still happens while Time.timeScale is 0.
            float fadeTime = colors.fadeDuration;
            float elapsedTime = 0f;

            while (elapsedTime < fadeTime)
            {
                elapsedTime += Time.unscaledDeltaTime;
                yield return null;
            }

            DoStateTransition(currentSelectionState, false);
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // While selected with sprite swap, the pressed sprite stays shown whatever state is
            // requested.
            if(transition == Transition.SpriteSwap && currentSelectionState == SelectionState.Selected)
            {
                image.overrideSprite = spriteState.pressedSprite;
                return;
            }
            
            base.DoStateTransition(state, instant);
        }

        private void Minus()
        {
            // Goes through the Value setter, so it clamps or wraps. The event is raised even if
            // Value did not change.
            Value--;

            GM.Instance.Event(minusEventType, minusEvent, "", 0f);
        }

        private void Plus()
        {
            Value++;

            GM.Instance.Event(plusEventType, plusEvent, "", 0f);
        }

        /// <summary>
        /// The default range is 0 to 1.
        /// </summary>
        private int minValue = 0;
        private int maxValue = 1;

        private RectTransform m_RectTransform;

        // Current value
        private int value = 0;
    }
}
