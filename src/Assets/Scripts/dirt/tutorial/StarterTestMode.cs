using UnityEngine;
using JALVIVIK.Vehicle;
using UnityEngine.UI;

using DynamicSoundController;

namespace JALVIVIK.DirtyRace
{
	public class StarterTestMode : Game
	{
	}
}
