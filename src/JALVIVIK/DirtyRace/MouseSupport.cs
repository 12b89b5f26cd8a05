/*
 * Hides the mouse cursor when mouse input is turned off in the profile. When it is on, the cursor
 * shows on movement and hides again after ten seconds without movement. The profile setting is
 * copied into the Rewired UI input module each time the component is enabled.
 */
using UnityEngine;
using Rewired.Integration.UnityUI;

namespace JALVIVIK.DirtyRace
{
    [RequireComponent(typeof(RewiredStandaloneInputModule))]
    class MouseSupport : MonoBehaviour
    {
        private float mouseXPos = 0f;
        private float mouseYPos = 0f;
        private float lastMouseMove = 0f;
        private RewiredStandaloneInputModule inputModule;

        private void OnEnable()
        {
            inputModule = GetComponent<RewiredStandaloneInputModule>();
            if (inputModule != null)
            {
                inputModule.allowMouseInput = Profile.Instance.AllowMouseInput;
                inputModule.allowMouseInputIfTouchSupported = Profile.Instance.AllowMouseInput;

                if (!Profile.Instance.AllowMouseInput)
                {
                    Cursor.visible = false;
                }
                else
                {
                    // Records the starting position, so Update does not count the first frame as
                    // movement.
                    mouseXPos = Input.mousePosition.x;
                    mouseYPos = Input.mousePosition.y;
                }
            }
        }

        private void Update()
        {
            if (!Profile.Instance.AllowMouseInput)
                return;

            if (inputModule != null)
            {
                if (Input.mousePosition.x != mouseXPos || Input.mousePosition.y != mouseYPos)
                {
                    mouseXPos = Input.mousePosition.x;
                    mouseYPos = Input.mousePosition.y;
                    lastMouseMove = Time.time;
                    Cursor.visible = true;
                }

                // lastMouseMove starts at 0, so a cursor that never moves is hidden once ten
                // seconds of game time have passed.
                if (lastMouseMove + 10 < Time.time)
                {
                    Cursor.visible = false;
                }
            }
        }

    }
}
