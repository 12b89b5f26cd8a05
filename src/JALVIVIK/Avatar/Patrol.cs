/*
 * Steers an NPC LocoAvatar along a list of waypoint transforms by writing Speed, Stop and
 * Direction on its enabled LocoAnimator each frame. Update measures the flat XZ distance to the
 * current target and, on arrival, advances the target through NextTarget according to the patrol
 * mode. It then turns the heading difference into a turn value and a speed. A Waypoint component
 * on a target overrides the default speed and arrival distance. Nothing moves while the avatar is
 * not an NPC or no enabled LocoAnimator is found.
 */
using System;
using JALVIVIK.Avatar.Animation;
using UnityEngine;

namespace JALVIVIK.Avatar
{
	public class Patrol : MonoBehaviour
	{
		public enum PatrolMode
		{
			ONE_WAY,
			TWO_WAY,
			LOOP
		}

		public Transform[] waypoints;

		public float speed = 0.5f;

		public float distance = 1f;

		public PatrolMode mode = PatrolMode.LOOP;

		private LocoAvatar npc;

		private int dir = 1;

		private int target;

		private LocoAnimator locoAnimator;

		public void ResetAnimator()
		{
			// If several LocoAnimators are enabled, the last one in component order is kept.
			Component[] components = base.gameObject.GetComponents<LocoAnimator>();
			Component[] locoAnimators = components;
			for (int i = 0; i < locoAnimators.Length; i++)
			{
				LocoAnimator locoAnimator = (LocoAnimator)locoAnimators[i];
				if (locoAnimator.enabled)
				{
					this.locoAnimator = locoAnimator;
					this.locoAnimator.BindAnimator(locoAnimator.animator);
					this.locoAnimator.smoothData = true;
					this.locoAnimator.speedSensitivity = 0.05f;
					this.locoAnimator.directionSensitivity = 0.1f;
					this.locoAnimator.strafeSensitivity = 0.05f;
					this.locoAnimator.directionDump = 0.01f;
				}
			}
		}

		private void Start()
		{
			npc = GetComponent<LocoAvatar>();
			if (npc == null)
			{
				throw new ArgumentNullException("Missing NPC in " + base.name + ", the AI gameObject needs to have NPC component!");
			}
			ResetAnimator();
		}

		private void OnEnable()
		{
			ResetAnimator();
		}

		private void Update()
		{
			if (locoAnimator == null)
			{
				ResetAnimator();
			}
			if (npc.aiType != CPAvatar.AIType.NPC || locoAnimator == null)
			{
				return;
			}
			// Height is dropped, so a waypoint above or below the character still counts as
			// reached. The waypoints array must hold at least one entry.
			Vector3 waypointFlatPosition = new Vector3(waypoints[target].transform.position.x, 0f, waypoints[target].transform.position.z);
			Vector3 npcFlatPosition = new Vector3(npc.character.transform.position.x, 0f, npc.character.transform.position.z);
			float distanceToWaypoint = Vector3.Distance(waypointFlatPosition, npcFlatPosition);
			Waypoint waypoint = waypoints[target].GetComponent<Waypoint>();
			float arrivalDistance = ((waypoint != null) ? waypoint.distance : distance);
			float walkSpeed = ((waypoint != null) ? waypoint.speed : speed);
			if (distanceToWaypoint < arrivalDistance)
			{
				// In ONE_WAY mode the last waypoint is final: the NPC stops there, and every later
				// Update returns without steering.
				if (mode == PatrolMode.ONE_WAY && target == waypoints.Length - 1)
				{
					locoAnimator.Speed = 0f;
					locoAnimator.Stop = true;
					return;
				}
				NextTarget();
			}
			Quaternion to = Quaternion.LookRotation(waypoints[target].transform.position - npc.character.transform.position);
			float signedAngle = GetSignedAngle(npc.character.transform.rotation, to);
			float targetDirection = 0f;
			// The heading error in degrees maps to a turn value: within ±7 degrees there is no
			// turn, up to 30 degrees a light turn of 0.1, and beyond that a hard turn of 0.7. For
			// example, 20 gives 0.1 and -45 gives -0.7.
			if (signedAngle > 7f && signedAngle < 30f)
			{
				targetDirection = 0.1f;
			}
			else if (signedAngle >= 30f && signedAngle <= 180f)
			{
				targetDirection = 0.7f;
			}
			else if (signedAngle < -7f && signedAngle >= -30f)
			{
				targetDirection = -0.1f;
			}
			else if (signedAngle < -30f && signedAngle >= -180f)
			{
				targetDirection = -0.7f;
			}
			else
			{
				targetDirection = 0f;
			}
			// Beyond 120 degrees the NPC halts and turns fully in place, and between 80 and 120
			// degrees it walks at half speed.
			if (signedAngle > 120f || signedAngle < -120f)
			{
				locoAnimator.Speed = 0f;
				locoAnimator.Stop = true;
				if (signedAngle < -120f)
				{
					targetDirection = -1f;
				}
				else
				{
					targetDirection = 1f;
				}
			}
			else if (signedAngle > 80f || signedAngle < -80f)
			{
				locoAnimator.Speed = walkSpeed / 2f;
				locoAnimator.Stop = false;
			}
			else
			{
				locoAnimator.Stop = false;
				locoAnimator.Speed = walkSpeed;
			}
			// Moves 20% of the way to the target each frame, so a jump from 0 to 0.7 reads 0.14
			// after one frame.
			locoAnimator.Direction = Mathf.Lerp(locoAnimator.Direction, targetDirection, 0.2f);
		}

		private void NextTarget()
		{
			if (mode == PatrolMode.LOOP)
			{
				target++;
				if (target == waypoints.Length)
				{
					target = 0;
				}
			}
			else if (mode == PatrolMode.TWO_WAY)
			{
				// TWO_WAY bounces off the ends: with four waypoints the order runs 0, 1, 2, 3, 2,
				// 1, 0, 1.
				target += dir;
				if (target == waypoints.Length)
				{
					target = waypoints.Length - 2;
					dir = -1;
				}
				if (target == -1)
				{
					target = 1;
					dir = 1;
				}
			}
			if (mode == PatrolMode.ONE_WAY && target < waypoints.Length - 1)
			{
				target++;
			}
		}

		/// <summary>
		/// Compares yaw only. Each rotation is reduced to a heading from the x and z of its forward
		/// vector and converted to degrees, and DeltaAngle returns the shortest signed difference
		/// in the range -180 to 180.
		/// </summary>
		private float GetSignedAngle(Quaternion q1, Quaternion q2)
		{
			Vector3 forward1 = q1 * Vector3.forward;
			Vector3 forward2 = q2 * Vector3.forward;
			float heading1 = Mathf.Atan2(forward1.x, forward1.z) * 57.29578f;
			float heading2 = Mathf.Atan2(forward2.x, forward2.z) * 57.29578f;
			return Mathf.DeltaAngle(heading1, heading2);
		}
	}
}
