/*
 * Plain data component: car, lap time, track, build version, waypoint interval and direction, with
 * no logic.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class WaypointStats : MonoBehaviour
	{
		public string carName = "";
		public string laptime = "";
		public string trackName = "";
		public string buildVersion = "";
		public float waypointInterval = 0.0f;
		public bool reverseDirection = false;
	}
}
