using UnityEngine;
using Rewired;

namespace JALVIVIK.DirtyRace
{
    public class GarageControl : IControl
    {
        Rewired.Player input;

        public GarageControl(Rewired.Player playerInput)
        {
            input = playerInput;
        }

        public void SetProfile(string name)
        {
        }

        public void ProcessInput()
        {
        }
    }

}
