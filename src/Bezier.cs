/*
 * Evaluates a cubic Bézier curve from four positions cached by CollectPoints, first at Start.
 */
using UnityEngine;


public class Bezier : MonoBehaviour
{
	public Transform[] points;
	private Vector3[] pos = new Vector3[4];

	private void Start()
	{
		CollectPoints();
	}

	public Vector3 Evaluate(float t)
	{
		return CalculateCubicBezierPoint(t, pos[0], pos[1], pos[2], pos[3]);
	}

	public Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float u = 1 - t;
		float tt = t * t;
		float uu = u * u;
		float uuu = uu * u;
		float ttt = tt * t;

		// t = 0 gives p0, t = 1 gives p3, and t = 0.5 weighs the points 1/8, 3/8, 3/8, 1/8.
		Vector3 p = uuu * p0 + 3 * uu * t * p1 + 3 * u * tt * p2 + ttt * p3;

		return p;
	}

	public void CollectPoints()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			pos[i] = points[i].position;
		}
	}
}
