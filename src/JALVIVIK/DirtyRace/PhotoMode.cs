/*
 * A Game subclass that only holds a CameraRotate reference and a list of position transforms.
 */
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class PhotoMode : Game
	{
		#region ctor

		public CameraRotate cameraRotate;

		public List<Transform> positions = new List<Transform>();

		#endregion
	}
}
