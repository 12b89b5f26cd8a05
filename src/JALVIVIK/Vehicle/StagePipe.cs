/*
 * Holds bypass valve settings and leaves detailed-info text unchanged.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class StagePipe : VComp 
	{
		public bool byPassValve = false;
		public float bypassLimit = 0.7f;

		public override string GetDetailedInfo(string str)
		{
			return str;
		}
	}
}
