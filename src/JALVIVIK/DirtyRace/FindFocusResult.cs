/*
 * What a screen's FindFocus returns; UNIMPLEMENTED lets FocusManager pick a button.
 */
namespace JALVIVIK.DirtyRace {
	public enum FindFocusResult {
		SUCCESS,
		FAIL,
		UNIMPLEMENTED,
		DONOTCARE
	}
}
