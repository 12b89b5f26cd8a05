using UnityEngine;
using JALVIVIK.Misc;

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
