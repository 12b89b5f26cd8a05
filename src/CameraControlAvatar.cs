/*
 * Third-person camera for the player's avatar character: on enable it snaps behind the character,
 * then each LateUpdate eases its yaw toward the character's and sits followDistance behind at a
 * height derived from the character's pitch.
 */
using JALVIVIK;
using JALVIVIK.Avatar;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;

public class CameraControlAvatar : ACameraControl
{
	Transform marker;
	public float height;
	public float dampingHorizontal = 6.0f;
	public Vector3 targetVerticalOffset;
	public float followDistance;

	void OnEnable()
	{
		if (GM.Instance.Player.Avatar != null)
		{
			Target = GM.Instance.Player.Avatar.character.transform;
			SmoothFollow(true);
		}
	}

	void LateUpdate()
	{

		if (target)
		{
			SmoothFollow(false);
		}
	}

	void SmoothFollow(bool init = false)
	{
		float wantedRotationAngle = target.eulerAngles.y;
		// Pitch adds tan(pitch) × followDistance; e.g. 10° at distance 5 adds about 0.88.
		float wantedHeight = target.position.y + height + Mathf.Tan(Mathf.Deg2Rad * target.transform.localEulerAngles.x) * followDistance;

		float currentRotationAngle = transform.eulerAngles.y;
		Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

		if (init)
		{
			currentRotation = Quaternion.Euler(0, wantedRotationAngle, 0);
		}
		else
		{
			currentRotation = Quaternion.Lerp(currentRotation, Quaternion.Euler(0, wantedRotationAngle, 0), Time.deltaTime * dampingHorizontal);
		}

		Vector3 camPosition = target.position;
		camPosition -= currentRotation * Vector3.forward * followDistance;

		float groundHeight = TerrainTools.GetGroundHeight(camPosition);
		// If the ground lies higher than 0.4 below the wanted height, the camera is raised a
		// further 0.4.
		if (groundHeight > wantedHeight - 0.4f)
		{
			wantedHeight += 0.4f;
		}

		camPosition.y = wantedHeight;

		transform.position = camPosition;
		transform.LookAt(target.position + targetVerticalOffset);
	}
}
