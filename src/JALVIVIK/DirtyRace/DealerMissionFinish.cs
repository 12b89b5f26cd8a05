using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    // mission finish
    public class DealerMissionFinish : MissionState
    {
        // constructor
        public DealerMissionFinish(Mission mission, int id)
            : base(mission, id)
        {
        }

        // call at the enter of state
        // return false if you want to exit immediatelly
        public override bool OnEnter(GameController.Mode mode)
        {
            // The state completes on entry. The last argument is the delay, so "mission_updated"
            // reaches UI listeners one second later.
            isComplete = true;
            GM.Instance.Event(GameEventType.UI, "mission_updated", "", 1f);
            return true;
        }
    }
}
