/*
 * Orders drivers for the standings: drivers that have finished come first, ordered by result
 * position, and all others follow.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    class PositionComparer : IComparer<Driver>
    {
		public int Compare(Driver a, Driver b)
        {
            // Check if one driver has already finished
            bool afinished = (a.AI == Vehicle.AIMode.Finish || a.AI == Vehicle.AIMode.Stop) && a.result.finished;
            bool bfinished = (b.AI == Vehicle.AIMode.Finish || b.AI == Vehicle.AIMode.Stop) && b.result.finished;
            if (!afinished && !bfinished)
            {
                // Between two unfinished drivers the larger dnfPosition sorts first; for example 5
                // against 3 returns -2.
                return b.dnfPosition - a.dnfPosition;
            }

            if (afinished && bfinished)
            {
                return a.result.position - b.result.position;
            }

            if (afinished)
            {
                return (-1);
            }

            return (1);
        }
    }
}
