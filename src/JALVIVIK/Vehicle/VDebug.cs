using UnityEngine;

namespace JALVIVIK.Vehicle
{
    // The game's debug log.
    public static class VDebug
    {
        /// <summary>
        /// Forwards to Unity's Debug.Log unchanged, with no filtering or prefix.
        /// </summary>
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
