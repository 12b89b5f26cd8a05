/*
 * Category given to GM.Instance.Event; Garage reports newspaper purchases as UI.
 */
namespace JALVIVIK.DirtyRace{
	public enum GameEventType {
        ERROR,
        GAME,
        RACE,
        CAR,
        UI
	}
}
