/*
 * Cut-scene camera flying along one curve while looking at another, both sampled at elapsed time
 * over duration, reset on enable.
 */
using JALVIVIK.DirtyRace;
using UnityEngine;

public class BezierFlyCameraController : CutSceneCameraController
{
	public Bezier route;
	public Bezier cameraTarget;
	public float duration = 0;
	private float time = 0;

	private void OnEnable()
	{
		time = 0;
	}

	public override void UpdateCamera(Transform target)
	{
		if (target != null)
		{
			time += Time.deltaTime;
			transform.position = route.Evaluate(time/ duration);
			transform.LookAt(cameraTarget.Evaluate(time / duration));
		}
	}
}
