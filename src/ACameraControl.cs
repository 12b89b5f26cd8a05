/*
 * Camera base class: assigning Target stores the transform, then calls InitTarget, an empty hook
 * subclasses may override.
 */
using Rewired;
using JALVIVIK.Vehicle;
using UnityEngine;

public class ACameraControl : MonoBehaviour
{
	public static Player playerInput;
	public Body body;

	protected Transform target;

	public bool iteratable = false;

	public Transform Target
	{
		get { return target; }
		set
		{
			target = value;
			InitTarget();
		}

	}

	protected virtual void InitTarget ()
    {
    }
}
