/*
 * Serves as the base for one step of a mission. It holds the owning Mission, a numeric id, the
 * player Driver read from GM on construction, and the isComplete and isFinished flags that
 * subclasses set. Subclasses must implement OnEnter; the other hooks do nothing by default, except
 * that OnExit marks the state finished. Equality and hashing use only id.
 */
using System;
using Mode = JALVIVIK.DirtyRace.GameController.Mode;

namespace JALVIVIK.DirtyRace
{
    public abstract class MissionState
    {
        protected Mission mission;
        protected int id;
        protected bool isComplete = false;
        protected bool isFinished = false;
        protected Driver player;

        public int Id {get {return id;}}
        public bool IsComplete {get {return isComplete;}}
        public bool IsFinished {get {return isFinished;}}

        public abstract bool OnEnter(Mode mode);

        public virtual void OnUpdate(Mode mode)
        {
        }

        public virtual void OnExit(Mode mode)
        {
            // Subclasses that override OnExit must call this base method, or IsFinished stays
            // false.
            isFinished = true;
        }

        public virtual void OnEvent(GameEventType type, string eventName, string data)
        {
        }

        public virtual void Help()
        {
            // Default help; HasHelp returns false alongside it.
            GM.Instance.Dialog("Charlie", "mission_nohelp", true);
        }
        
        public virtual bool HasHelp()
        {
            return false;
        }

        /// <summary>
        /// null means the lobby is not skipped.
        /// </summary>
        public virtual string SkipLobbyWithMissionRace(string scene)
        {
            return null;
        }
        public virtual bool AllowMainMenus()
        {
            return true;
        }

        public MissionState(Mission mission, int id)
        {
            this.mission = mission;
            this.id = id;
            isComplete = false;
            isFinished = false;

            // The player is read once here and is not refreshed later.
            player = GM.Instance.Player;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            
            MissionState other = obj as MissionState;
            // Casting to Object makes this a plain reference null check that skips any overloaded
            // operator.
            if ((Object)other == null)
                return false;

            // Only id is compared, so two states of different types with the same id count as
            // equal.
            return id == other.id;
        }

        public bool Equals(MissionState p)
        {
            // If parameter is null, return false.
            if ((Object)p == null)
                return false;

            return id == p.id;
        }

        public override int GetHashCode()
        {
            // Returning id keeps the hash consistent with Equals.
            return id;
        }
    }
}
