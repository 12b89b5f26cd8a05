/*
 * Shows or hides all direct children of this object in response to GM game, race and UI events. It
 * subscribes in OnEnable and unsubscribes in OnDisable. With a trackID, the children mostly follow
 * RaceManager's lock state for that track. Without one, a walk-mode rule applies. Attaching a hook
 * or accepting a race shows them, and the "LeaveTrack" UI event and "hook_detached" restore the
 * lock-based state.
 */
using UnityEngine;

// handles enroute events that would prevent racing
namespace JALVIVIK.DirtyRace
{
    public class RoadBlock : MonoBehaviour
    {
        public string trackID = "";

        public bool blockingWalkMode = true;

        void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;
            GM.OnRaceEvent += ProcessRaceEvent;
            GM.OnUIEvent += ProcessUIEvent;

            // A trackID takes precedence: a locked track shows the block and an unlocked one hides
            // it, whatever the player state. The walk-mode rule is checked only when trackID is
            // empty.
            if(!string.IsNullOrEmpty(trackID)) {
                EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
            }
            else if(
                GM.Instance.gameController != null 
                    && GM.Instance.gameController.player != null 
                    && GM.Instance.gameController.player.state == PlayerController.State.WALK 
                    && blockingWalkMode
                ) {
                EnableRoadBlock(true);
            }
            else {
                EnableRoadBlock(false); //no reason for this object to be enabled		
            }
        }

        void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
            GM.OnRaceEvent -= ProcessRaceEvent;
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void ProcessGameEvent(string eventName, string data)
        {
            // Hides only the block whose trackID equals the event data.
            if(eventName == "UnlockRace" && data == trackID) {
                EnableRoadBlock(false);
            }
            else if(eventName == "hook_attached") {
                EnableRoadBlock(true);
            }
            else if(eventName == "hook_detached") { //enables blocks applicable for the given scenario						
                if(!string.IsNullOrEmpty(trackID)) {
                    EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                }
                else {
                    EnableRoadBlock(false);
                }
            }
            else if(eventName == "GameModeChanged") {
                GameController game = GM.Instance.gameController;
                // Here the walk check comes before the trackID check and ignores blockingWalkMode,
                // unlike OnEnable.
                if(game != null && game.player != null && game.player.state == PlayerController.State.WALK) {
                    EnableRoadBlock(true);
                }
                else if(!string.IsNullOrEmpty(trackID)) {
                    EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                }
                else {
                    EnableRoadBlock(false);
                }
            }
            else if(eventName == "DisableRoadBlock" && data == this.gameObject.name) {
                EnableRoadBlock(false);
            }
        }

        private void ProcessRaceEvent(string eventName, string data)
        {
            if(eventName == "Accepted") {
                // Stays shown until a "LeaveTrack" UI event or another game event resets it.
                EnableRoadBlock(true); //race starts, block everything
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            if(eventName == "LeaveTrack") {
                if(!string.IsNullOrEmpty(trackID)) {
                    EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                }
                else {
                    EnableRoadBlock(false);
                }
            }
        }

        /// <summary>
        /// Only direct children are toggled. This object stays active and so keeps its event
        /// subscriptions.
        /// </summary>
        private void EnableRoadBlock(bool flag)
        {
            foreach(Transform t in this.transform)
                t.gameObject.SetActive(flag);
        }
    }
}
//ns
