/*
 * Saved in profiles as its int value: Male 0, Female 1.
 */
namespace JALVIVIK.DirtyRace
{
	public enum Gender
	{
		Male,
		Female
	}
}
