/*
 * Holds a static version label and a closed flag, with no behaviour.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class WaypointEditor:MonoBehaviour
    {
        public static string version = "WaypointEditor v" + "0.2.0";

        public bool closed = true;
	}
}
