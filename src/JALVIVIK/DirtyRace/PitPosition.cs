/*
 * Moves this object to the pit slot that matches the player's race number; setting RaceNumberIndex
 * moves it at once.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class PitPosition : MonoBehaviour
    {
        public Transform[] positions;

        int raceNumberIndex = 1;

        public int RaceNumberIndex
        {
            set
            {
                raceNumberIndex = value;
                SetPosition();
            }
        }

        private void Awake()
        {
            Driver player = GM.Instance.Player;

            if (player != null && positions != null)
            {
                // raceNumber 1 maps to slot 0, and higher numbers are capped at the last slot.
                // With five slots, number 3 gives index 2 and number 9 gives index 4.
                RaceNumberIndex = Mathf.Min(player.raceNumber-1,positions.Length-1);
            }
        }

        void SetPosition()
        {
            transform.position = positions[raceNumberIndex].position;
        }
    }
}
