using System;

using UnityEngine;

namespace JALVIVIK.AreaCloner
{
	/// <summary>
	/// this class is used to save the line layer cloning data
	/// </summary>
	[Serializable]

	public class AreaClonerLineLayer
	{
		#region variables

		/// <summary>
		/// contains the object to clone
		/// </summary>
		public GameObject sourceObject;

		/// <summary>
		/// distance value for distance based cloning
		/// </summary>
		[Tooltip("Use this value to give the repeating interval size for distance based cloning.\nSet 'Count' to zero to activate distance based cloning. If 'Count' is not zero this value will not be used because count based cloning is active!")]
		public double cloningDistance;

		/// <summary>
		/// rotation values (current)
		/// </summary>
		public Vector3 rotation = Vector3.zero;

		/// <summary>
		/// scale values (current)
		/// </summary>
		public Vector3 scale = Vector3.one;

		/// <summary>
		/// offset values (min)
		/// </summary>
		public Vector3 offsetMin = Vector3.zero;

		/// <summary>
		/// offset values (max)
		/// </summary>
		public Vector3 offsetMax = Vector3.zero;

		/// <summary>
		/// rotation values (min)
		/// </summary>
		public Vector3 rotationMin = Vector3.zero;

		/// <summary>
		/// rotation values (max)
		/// </summary>
		public Vector3 rotationMax = Vector3.zero;

		/// <summary>
		/// scale values (min)
		/// </summary>
		public Vector3 scaleMin = Vector3.one;

		/// <summary>
		/// scale values (max)
		/// </summary>
		public Vector3 scaleMax = Vector3.one;

		/// <summary>
		/// scale value (min)
		/// </summary>
		public float scaleMinLocked = 1F;

		/// <summary>
		/// scale value (max)
		/// </summary>
		public float scaleMaxLocked = 1F;

		/// <summary>
		/// lock the scaling
		/// </summary>
		public bool scaleLock = true;

		#endregion
	}
}
