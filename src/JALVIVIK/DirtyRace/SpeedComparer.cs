/*
 * Orders drivers by top speed, fastest first.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	class SpeedComparer : IComparer<Driver>
    {
		public int Compare(Driver a, Driver b)
		{
            // The difference is cast to int, so speeds less than 1 apart, such as 120.7 and 120.2,
            // compare as equal.
            return (int)(b.result.topSpeed - a.result.topSpeed);
        }
	}
}
