/*
 * Makes a Selectable that flips a wrapped Toggle when it is submitted or pressed. OnSubmit flips
 * the value, forces the Pressed visual, and starts a coroutine that waits the color fade duration
 * in unscaled time before restoring the current selection state. The DoStateTransition override
 * keeps the pressed sprite shown while the control is selected in sprite-swap mode.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CPToggle : Selectable, ISubmitHandler
    {
        [Header("Toggle")]
        [SerializeField]
        private Toggle toggle;

        /// <summary>
        /// Reads and writes the wrapped toggle directly; setting it does not play the pressed
        /// visual that OnSubmit plays.
        /// </summary>
        public bool Value
        {
            get { return toggle.isOn; }
            set { toggle.isOn = value; }
        }

        protected override void Start()
        {
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;

            toggle.isOn = !toggle.isOn;
            DoStateTransition(SelectionState.Pressed, false);
            StartCoroutine(OnFinishSubmit());
        }

        /// <summary>
        /// React to the pointer down event.
        /// </summary>
        /// <param name="eventData">Current event data.</param>
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            // Pointer presses take the same path as submit, so a click flips the toggle the way a
            // controller submit does.
            OnSubmit(eventData);
        }

        private IEnumerator OnFinishSubmit()
        {
            var fadeTime = colors.fadeDuration;
            var elapsedTime = 0f;

            while (elapsedTime < fadeTime)
            {
                elapsedTime += Time.unscaledDeltaTime;
                yield return null;
            }

            DoStateTransition(currentSelectionState, false);
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // While selected in sprite-swap mode any requested state shows the pressed sprite, so
            // the restore at the end of OnFinishSubmit keeps that look.
            if (transition == Transition.SpriteSwap
                && currentSelectionState == SelectionState.Selected)
            {
                image.overrideSprite = spriteState.pressedSprite;
                return;
            }
            else
            {
                base.DoStateTransition(state, instant);
            }
        }
    }
}
