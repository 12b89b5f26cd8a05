/*
 * Each frame it reads the current race as a RaceLap and shows the first driver's race time and
 * last lap time with two decimals, completed laps against the lap total, and position. The cast
 * throws InvalidCastException when the current race is another type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
    public class RaceLapHUD : MonoBehaviour {
        public Text timeText;
        public Text laptimeText;
        public Text lapsText;
        public Text posText;

        private Driver driver;
        private RaceLap race;

        private void Awake() {
        }

        private void Update() {
            race = (RaceLap)RaceManager.Instance.Race;
            if (race != null) {
                driver = race.drivers[ 0 ];
                if (driver == null) {
                    return;
                }

                timeText.text = race.RaceTime.ToString("0.00");
                lapsText.text = driver.result.laps.Count.ToString("0") + "I " + race.numberOfLaps.ToString("0");
                laptimeText.text = driver.result.LastLaptime.ToString("0.00");

                posText.text = driver.result.position.ToString("0");
            }
        }
    }
}
