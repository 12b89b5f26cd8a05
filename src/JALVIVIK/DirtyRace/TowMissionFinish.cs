/*
 * Final state: on entry it closes the notepad info, marks itself complete and posts a mission
 * update.
 */
namespace JALVIVIK.DirtyRace
{
    public class TowMissionFinish : MissionState
    {
        public TowMissionFinish(Mission mission, int id) : base(mission, id)
        {            
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            GM.Instance.Event(GameEventType.UI, "notepadinfo_will_be_closed");
            isComplete = true;
            GM.Instance.Event(GameEventType.UI, "mission_updated", "", 1);
            return true;
        }
    }
}
