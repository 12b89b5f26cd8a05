namespace JALVIVIK.DirtyRace {
    using System.Collections.Generic;

    /// <summary>
    /// Custom comparer used for organizing the events in the main menu.
    /// </summary>
    public class EventCardComparer : IComparer<EventCard> {
        /// <summary>
        /// Cards sort by ascending order. At equal order a practice card comes first, and two cards
        /// that match in both fields compare equal.
        /// </summary>
        public int Compare(EventCard a, EventCard b) {
            if (a.order == b.order) {
                if (a.practice && !b.practice) {
                    return -1;
                }
                else if (b.practice && !a.practice) {
                    return 1;
                }
            }

            return a.order - b.order;
        }
    }
}
