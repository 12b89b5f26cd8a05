/*
 * Counts down a period given in ticks of 0.02 seconds using frame time and reports when it
 * elapses.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    class VTimer
    {
        private int tickValue;
        private float tickTime;
        private float timer;        

        /// <summary>
        /// Setting a new value converts it to seconds (5 ticks = 0.1 s) and restarts the countdown;
        /// the same value is ignored.
        /// </summary>
        public int TickValue {
            set {
                if (tickValue != value) {
                    tickValue = value;
                    tickTime = (float)(value * .02f);
                    timer = tickTime;
                }
            }
            get {
                return tickValue;
            }
        }

        public VTimer(int tick) {
            TickValue = tick;
        }

        /// <summary>
        /// Fires once per period; any overshoot past zero is dropped when the timer reloads.
        /// </summary>
        public bool Tick() {
            timer -= Time.deltaTime;
            if (timer < 0) {
                timer = tickTime;
                return true;
            }
            return false;
        }

        public void Reset() {
            timer = tickTime;
        }
    }
}
