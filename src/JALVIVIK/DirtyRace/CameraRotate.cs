using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	// The photo mode's orbiting camera rig.
	public class CameraRotate : MonoBehaviour
	{
	}
}
