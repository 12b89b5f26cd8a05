/*
 * Per-waypoint speed and arrival distance that Patrol uses instead of its defaults, shown with an
 * icon in the editor.
 */
using UnityEngine;

namespace JALVIVIK.Avatar
{
	public class Waypoint : MonoBehaviour
	{
		public float speed;

		public float distance;

		private void OnDrawGizmos()
		{
			Gizmos.DrawIcon(base.transform.position, "JALVIVIK/cp-logo.png");
		}
	}
}
