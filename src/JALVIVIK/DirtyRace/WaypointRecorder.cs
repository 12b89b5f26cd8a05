/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class WaypointRecorder : MonoBehaviour
	{
	}
}
