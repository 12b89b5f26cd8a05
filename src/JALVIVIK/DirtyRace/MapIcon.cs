/*
 * Makes a world object with a MeshCollider into a clickable icon that opens the Map or Help UI.
 * Hovering shows the highlight sprite only when a click is currently allowed. A click posts a UI
 * "Show" event carrying eventName, which comes back through GM.OnUIEvent to ProcessUIEvent and
 * creates the matching UI. "NewMechanicMode" events enable the collider only in "Normal" mode,
 * which turns clicking off in every other mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class MapIcon : MonoBehaviour
    {
        public string eventName;
        public SpriteRenderer icon;
        private MeshCollider meshCollider;

        void OnEnable()
        {
            // The highlight stays off until the mouse enters.
            icon.enabled = false;
            GM.OnUIEvent += ProcessUIEvent;

            meshCollider = GetComponent<MeshCollider>();
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Show":
                    {
                        if (data == "Map")
                        {
                            ShowMap();
                        }

                        if (data == "Help")
                        {
                            ShowHelp();
                        }
                    }
                    break;
                case "NewMechanicMode":
                    {
                        if (meshCollider != null)
                        {
                            // Any mode other than "Normal" disables the collider, so the icon
                            // cannot be hovered or clicked.
                            if (data == "Normal")
                            {
                                meshCollider.enabled = true;
                            }
                            else
                            {
                                meshCollider.enabled = false;
                            }
                        }
                    }
                    break;
            }
        }

        void OnMouseDown()
        {
            if (!IsValidClick())
            {
                icon.enabled = false;
                return;
            }
            // A busy player gets no click sound, but the Show event is still posted.
            if (!GM.Instance.Player.Busy)
            {
                AudioManager.Instance.PlaySound("sfx.ui.onClick", 0f);
            }
            GM.Instance.Event(GameEventType.UI, "Show", eventName, 0f);
        }

        void OnMouseEnter()
        {
            if (!IsValidClick())
            {
                icon.enabled = false;
                return;
            }

            icon.enabled = true;
        }

        bool IsValidClick()
        {
            Mission mission = MissionControl.Instance.Mission;
            // Clicks are refused when GM disallows clicks, when the current mission disallows
            // buttons, or when the player has a job. A "Map" icon is also refused while the player
            // has no car.
            if (!GM.Instance.IsValidClick || (mission != null && !mission.AllowButtons()) || GM.Instance.Player.job != null || (eventName == "Map" && GM.Instance.Player.car == null))
                return false;
            return true;
        }

        void OnMouseExit()
        {
            icon.enabled = false;
        }

        void ShowMap()
        {
            // The Map UI is created only when a game controller with a player exists. Otherwise
            // the click does nothing.
            if (GM.Instance.gameController == null || GM.Instance.gameController.player == null) return;
            GM.Instance.CreateUI("Map", 200, true);
        }

        void ShowHelp()
        {
            GM.Instance.CreateUI("Help", 200, true);
        }
    }
}
