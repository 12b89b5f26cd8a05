/*
 * Unity entry component that persists across scene loads and starts the GM singleton. It activates
 * the first display when one exists and advances GM once per fixed physics step.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class Main : MonoBehaviour
    {
        GM gm;

        public void Awake()
        {
            DontDestroyOnLoad(transform.gameObject);

            // When false, the Unity player does not keep running while the application is out of
            // focus.
            Application.runInBackground = false;
        }

        public void Start()
        {

            // Load singleton
            gm = GM.Instance;
            gm.Start();

            if (Display.displays.Length != 0)
            {
                Display.displays[0].Activate();
            }
        }

        public void FixedUpdate()
        {
            // Passes the fixed timestep rather than the frame delta, so GM advances at the physics
            // rate.
            gm.Update(Time.fixedDeltaTime);
        }
    }
}
