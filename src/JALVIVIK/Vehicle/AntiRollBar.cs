/*
 * Holds a bar's anti-roll value, clamped on Init to 1..MaxAntirollValue, and reports Power as that
 * value scaled by the wear modifier.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class AntiRollBar : VComp
	{
		public float antiRollValue = 1.3f;
		public bool isFront;

		public static float MaxAntirollValue = 7f;
        
        public float Power => antiRollValue * modifier;

		public override void Init()
		{
			base.Init();

			antiRollValue = Mathf.Clamp(antiRollValue, 1f, MaxAntirollValue);
		}

		public override string GetDetailedInfo(string str)
		{
			// A value of 1.3 shows as diameter 13.
			str = str.Replace("[diameter]", Mathf.Round(antiRollValue * 10f).ToString());

			return str;
		}
	}
}
