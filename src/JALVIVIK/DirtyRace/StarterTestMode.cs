/*
 * Declares a Game subclass with no members of its own.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using UnityEngine.UI;


namespace JALVIVIK.DirtyRace
{
	public class StarterTestMode : Game
	{
	}
}
