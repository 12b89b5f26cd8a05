/*
 * Car camera that either sits on a mount or trails the car. Mounts are children of CameraMounts
 * named after a Dir value; SetCameraPosition picks the one matching the current direction and,
 * when not fixed, derives follow distance, height and look offset from it, then snaps into place.
 * Each LateUpdate reads the car from CameraManager, shows an overhead view while the car is upside
 * down and for a second after, and otherwise re-applies the mount or eases behind the car.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using JALVIVIK;
using UnityEngine;
using Rewired;

public class CameraControlCar : ACameraControl
{

	public enum Dir
	{
		Forward,
		Backward,
		Left,
		Right
	}

	Dir direction;
	public Dir Direction
	{
		get { return direction; }
		set
		{
			if (direction != value)
			{
				direction = value;
				SetCameraPosition();
			}
		}
	}


	float upsideTimer = 0;

	public bool fixedMount = false;

	public float horizontalDamping = 0.95f;
	public float verticalDamping = 6.0f;

	Transform cameraMounts;
	public Transform CameraMounts
	{
		set
		{
			cameraMounts = value;
			// If direction was already Forward the setter does nothing, so the explicit call below
			// still applies the new mounts.
			Direction = Dir.Forward;
			SetCameraPosition();
		}
	}
	public CarLogic car;
	Transform marker;

	float height;
	Vector3 targetVerticalOffset;
	float followDistance;

	void OnEnable()
	{
		Direction = Dir.Forward;
		upsideTimer = 0;
	}

	void LateUpdate()
	{
		car = CameraManager.Instance.Car;
		if (car != null)
		{
			// Each upside-down frame pushes the timer one second ahead, so the overhead view lasts
			// until a second after the car rights itself.
			if(car.IsUpside)
            {
				upsideTimer = Time.time + 1;
            }

			if (upsideTimer > Time.time)
            {
				transform.position = car.transform.position + Vector3.up * 15 + Vector3.right * 5;
				transform.LookAt(car.transform);
            } else
            {

				if (fixedMount)
				{
					SetCameraPosition();
				}
				else
				{
					SmoothFollow();
				}
			}
		}
	}

	void SetCameraPosition()
	{
		if (cameraMounts == null || car == null)
		{
			return;
		}

		string dir = direction.ToString();
		CameraManager cam = CameraManager.Instance;

		for (int i = 0; i < cameraMounts.childCount; i++)
		{
			Transform child = cameraMounts.GetChild(i);
			if (child != null && child.name == dir)
			{
				transform.position = child.position;
				// In a detailed-interior cockpit facing forward, rotation is blended toward the
				// body's look-left or look-right transform by 0.75 × |headAngle|; e.g. headAngle
				// -0.4 slerps 30% toward look-left.
				if (!(body != null && (body.detailedInterior) && cameraMounts.gameObject.name == "Cockpit" && direction == Dir.Forward))
				{
					transform.rotation = child.rotation;
				} else
				{
					transform.rotation = Quaternion.Slerp(
						child.rotation,
						cam.headAngle < 0 ? body.lookLeftTransform.rotation : body.lookRightTransform.rotation,
						Mathf.Abs(cam.headAngle) * 0.75f);
				}

				if (!fixedMount)
				{
					marker = child;

					followDistance = Vector2.Distance(new Vector2(car.transform.position.x, car.transform.position.z),
						new Vector2(marker.position.x, marker.position.z));


					height = marker.localPosition.y;
					// The look target sits tan(pitch) × distance below the mount height, so aiming
					// at it tilts the camera down by about the mount's pitch; e.g. height 2, pitch
					// 10°, distance 6 gives about 0.94.
					targetVerticalOffset = Vector3.up *
						(height - Mathf.Tan(Mathf.PI * (marker.localEulerAngles.x / 180)) * followDistance);

					InitSmoothFollow();
				}
			}
		}
	}

	void InitSmoothFollow()
	{
		target = car.transform;

		if (!target)
		{
			return;
		}

		float wantedRotationAngle = target.eulerAngles.y;
		// The car's pitch term is divided by 8; e.g. 20° pitch at distance 8 adds only about 0.36.
		float wantedHeight = target.position.y + height +
							 Mathf.Tan(Mathf.Deg2Rad * target.transform.localEulerAngles.x) * followDistance / 8;

		if (Direction == Dir.Backward)
		{
			wantedRotationAngle += 180;
		}

		Quaternion currentRotation = Quaternion.Euler(0, wantedRotationAngle, 0);

		transform.position = target.position;
		transform.position -= currentRotation * Vector3.forward * followDistance;

		transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, target.rotation.z);
		transform.position = new Vector3(transform.position.x, wantedHeight, transform.position.z);

		transform.LookAt(target.position + targetVerticalOffset);
	}

	void SmoothFollow()
	{
       
		target = car.transform;

		if (!target)
		{
			return;
		}

		float wantedRotationAngle = target.eulerAngles.y;

		switch (direction)
		{
			case Dir.Left:
				wantedRotationAngle -= 90;
				break;

			case Dir.Right:
				wantedRotationAngle += 90;
				break;

			case Dir.Backward:
				wantedRotationAngle += 180;
				break;
		}

		float wantedHeight = target.position.y + height + Mathf.Tan(Mathf.Deg2Rad * target.transform.localEulerAngles.x) * followDistance / 8;

		float currentRotationAngle = transform.eulerAngles.y;
		float currentHeight = transform.position.y;

		// Easing factor is damping × (1 − e^(−10·dt)); at 60 fps with default damping that is
		// about 0.15 of the remaining angle per frame.
		currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, horizontalDamping * (1 -  Mathf.Exp( -10 * Time.deltaTime)));
		currentHeight = Mathf.Lerp(currentHeight, wantedHeight, verticalDamping * (1 - Mathf.Exp(-10 * Time.deltaTime)));

		Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

		transform.position = target.position;
		transform.position -= currentRotation * Vector3.forward * followDistance;
		transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, target.rotation.z);
		Vector3 pos = transform.position;
		// With verticalDamping of 1 or more, Mathf.Lerp clamps t to 1, so y becomes currentHeight.
		pos.y = Mathf.Lerp(pos.y, currentHeight, verticalDamping);
		transform.position = pos;

		transform.LookAt(target.position + targetVerticalOffset);
	}

	/// <summary>
	/// Any string other than these four exact names is ignored.
	/// </summary>
	public void SetDirection(string dir)
	{
		switch (dir)
		{
			case "Forward":
				Direction = Dir.Forward;
				break;
			case "Backward":
				Direction = Dir.Backward;
				break;
			case "Left":
				Direction = Dir.Left;
				break;
			case "Right":
				Direction = Dir.Right;
				break;
		}
	}
}
