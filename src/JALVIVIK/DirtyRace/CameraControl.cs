/*
 * Drives cameras for cut scenes and a cockpit-style chase view. Each LateUpdate, CutSceneCam has
 * its assigned CutSceneCameraController update against the cam's target, then copies that
 * controller's position and rotation onto itself. The base controller only aims at the target.
 * CockpitCam follows the player's car on its own.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class FlyCameraController : CutSceneCameraController
	{
		public Vector3 startPosition;

		public Vector3 endPosition;

		public float duration;

		/// <summary>
		/// Seconds since the component was last enabled. OnEnable resets it, so each activation
		/// flies the path again from startPosition.
		/// </summary>
		private float time;

		private void OnEnable()
		{
			time = 0f;
		}

		public override void UpdateCamera(Transform target)
		{
			if (target != null)
			{
				time += Time.deltaTime;
				// Lerp clamps its fraction to 0..1. With duration 2, the camera is halfway at 1 s
				// and stays at endPosition from 2 s on. Time only advances while a target exists.
				transform.position = Vector3.Lerp(startPosition, endPosition, time / duration);
			}
		}
	}

	public class CutSceneCam : ACameraControl
	{
		public CutSceneCameraController cutSceneCameraController;

		private void LateUpdate()
		{
			if (cutSceneCameraController != null)
			{
				cutSceneCameraController.UpdateCamera(target);
				transform.position = cutSceneCameraController.transform.position;
				transform.rotation = cutSceneCameraController.transform.rotation;
			}
		}
	}

	public class CutSceneCameraController : MonoBehaviour
	{
		public virtual void UpdateCamera(Transform target)
		{
			if (target != null)
			{
				transform.LookAt(target);
			}
		}
	}

	public class CockpitCam : MonoBehaviour
	{
		public float distance = 10f;

		public float height = 5f;

		public float heightDamping = 2f;

		public float rotationDamping = 3f;

		public float lookAhead = 100f;

		private Transform target;

		private void Start()
		{
		}

		public void SetTarget(Transform target)
		{
			this.target = target;
		}

		private void LateUpdate()
		{
			// With no player car the cached target is dropped, so the next car that appears is
			// picked up.
			if (GM.Instance.Player.car == null)
			{
				target = null;
				return;
			}
			if (target == null)
			{
				target = GM.Instance.Player.car.gameObject.transform;
			}
			if (target == null)
			{
				return;
			}
			float wantedRotationAngle = target.eulerAngles.y;
			float wantedHeight = target.position.y + height;
			float currentRotationAngle = transform.eulerAngles.y;
			float currentHeight = transform.position.y;
			currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
			currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);
			Quaternion currentRotation = Quaternion.Euler(0f, currentRotationAngle, 0f);
			// Only yaw is smoothed. The camera sits distance units behind the target along the
			// damped heading, at a height eased toward the target's height plus height. Its
			// rotation is copied unsmoothed from the target.
			Vector3 position = target.position - currentRotation * Vector3.forward * distance;
			position.y = currentHeight;
			transform.position = position;
			transform.rotation = target.rotation;
		}
	}
}
