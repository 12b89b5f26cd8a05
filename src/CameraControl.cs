/*
 * Rotates the camera at fixed degrees per second per axis and, with autoAdvance, switches to
 * CameraManager's next camera every autoAdvanceInterval seconds.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using JALVIVIK;

public class CameraControl : ACameraControl
{
	[SerializeField]
	bool autoRotation;

	[SerializeField]
	float autoRotateX;

	[SerializeField]
	float autoRotateY;

	[SerializeField]
	float autoRotateZ;

	[SerializeField]
	bool autoAdvance;

	[SerializeField]
	float autoAdvanceInterval;
	/// <summary>
	/// -1 marks the timer unstarted; after a switch LateUpdate restarts it on the next frame.
	/// </summary>
	float timerStart = -1;

	void LateUpdate()
	{
		if (timerStart == -1)
		{
			timerStart = Time.time;
		}

		if (autoRotation)
		{
			transform.rotation = Quaternion.Euler(transform.eulerAngles.x + (autoRotateX * Time.deltaTime), transform.eulerAngles.y + (autoRotateY * Time.deltaTime), transform.eulerAngles.z + (autoRotateZ * Time.deltaTime));
		}

		if (autoAdvance && Time.time - autoAdvanceInterval > timerStart)
		{
			timerStart = -1;
			CameraManager.Instance.NextCamera(false);
		}
	}
}
