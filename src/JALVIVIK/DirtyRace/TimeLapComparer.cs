/*
 * Orders lap indices by a private copy of the lap times taken at construction.
 */
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    // Compares lap indices by their lap times.
    class TimeLapComparer : IComparer<int>
    {
        private List<float> lapTimes;

        public TimeLapComparer(ref List<float> lapTimes)
        {
            this.lapTimes = new List<float>(lapTimes);
        }

        public int Compare(int a, int b)
        {
            // Differences below 1 ms truncate to 0 and count as equal: 0.0004 s gives 0.
            return (int)((lapTimes[a] - lapTimes[b]) * 1000.0f);
        }
    }
}
