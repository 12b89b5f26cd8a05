/*
 * Wraps a Slider in a Selectable. While this control is selected, left and right moves nudge the
 * slider by a share of its range; other directions, and any move while unselected, fall back to
 * normal navigation. State transitions swap the handle between the normal and selected sprites,
 * and with SpriteSwap the selected state shows the pressed sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
    public class CPSlider : Selectable
    {
        [SerializeField]
        [Header("Slider")]
        private Slider slider = null;
        public float speed = 0.5f;
        public float value {
            get {
                return slider.value;
            }
            set {
                slider.value = value;
            }
        }

        public Sprite handleNormalSprite;
        public Sprite handleSelectedSprite;

        protected override void Start()
        {
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (currentSelectionState == SelectionState.Selected && slider != null)
            {
                switch (eventData.moveDir)
                {
                    // Left
                    case MoveDirection.Left:
                        // Each move step is range * speed * fixed timestep. For example, range
                        // 0..1, speed 0.5 and fixedDeltaTime 0.02 give 0.01 per step, and Slider
                        // clamps the result to its min and max.
                        slider.value -= ((slider.maxValue - slider.minValue) * speed * Time.fixedDeltaTime);
                        break;

                    // Right
                    case MoveDirection.Right:
                        slider.value += ((slider.maxValue - slider.minValue) * speed * Time.fixedDeltaTime);
                        break;

                    default:
                        base.OnMove(eventData);
                        break;
                }
            }
            else
            {
                base.OnMove(eventData);
            }
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            if (state == SelectionState.Selected)
            {
                if (handleSelectedSprite != null)
                {
                    slider.image.sprite = handleSelectedSprite;
                }
            }
            else if (state == SelectionState.Normal)
            {
                if (handleNormalSprite != null)
                {
                    slider.image.sprite = handleNormalSprite;
                }
            }

            // If SpriteSwap is used
            if (transition == Transition.SpriteSwap)
            {
                // This checks the current selection state, not the incoming one. It returns early
                // so the base transition does not overwrite the pressed override sprite.
                if (currentSelectionState == SelectionState.Selected)
                {
                    image.overrideSprite = spriteState.pressedSprite;
                    return;
                }
            }

            base.DoStateTransition(state, instant);
        }
    }
}
