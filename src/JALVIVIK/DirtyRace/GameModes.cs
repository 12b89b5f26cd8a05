/*
 * Four game mode values: EASY, MEDIUM, HARD, plus PARTY.
 */
namespace JALVIVIK.DirtyRace
{
	public enum GameModes
	{
		EASY,
		MEDIUM,
		HARD,
		PARTY
	}
}
