/*
 * Drag race that for now behaves exactly like a TimeLap race.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Dragrace : TimeLap
	{
		protected override void InitRace()
		{
			base.InitRace();
		}
	}
	
}
