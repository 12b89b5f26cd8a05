using UnityEngine;
using Rewired;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class GarageControl : IControl
    {
        Rewired.Player input;

        public GarageControl(Rewired.Player playerInput)
        {
            input = playerInput;
        }

        /// <summary>
        /// No input profile applies in the garage; the name is ignored.
        /// </summary>
        public void SetProfile(string name)
        {
        }

        // The ignition key in the garage: the service icons' ignition timing needs the engine idling
        public void ProcessInput()
        {
            CarLogic car = GM.Instance.Player.car;

            // GetButtonDown toggles once per press, not while held. Without a car the key does
            // nothing.
            if (car != null && input.GetButtonDown("Ignition"))
            {
                car.Ignition = !car.Ignition;
            }
        }
    }

}
