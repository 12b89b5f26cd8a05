/*
 * Implements IControl with a constructor and methods whose bodies are empty, so calls have no
 * effect.
 */
using UnityEngine;
using Rewired;

namespace JALVIVIK.DirtyRace
{
    public class HomeControl : IControl
    {
        public HomeControl(Rewired.Player playerInput)
        {
        }

        public void SetProfile(string name)
        {
        }

        public void ProcessInput()
        {
        }

    }

}
