using System;

using UnityEngine;

namespace JALVIVIK.AreaCloner
{
	/// <summary>
	/// this class is used to save the layer cloning data
	/// </summary>
	[Serializable]

	public class AreaClonerLayer
	{
		#region variables

		/// <summary>
		/// contains the object to clone
		/// </summary>
		public GameObject sourceObject;

		/// <summary>
		/// density value for area based cloning ( objects per 10000m² )
		/// </summary>
		[Tooltip("object / 10000 m²")]
		public int density;

		/// <summary>
		/// vertex offset ( min )
		/// </summary>
		public float offsetYmin;

		/// <summary>
		/// vertex offset ( max )
		/// </summary>
		public float offsetYmax;

		/// <summary>
		/// scale values (min)
		/// </summary>
		public float minScale = 1F;

		/// <summary>
		/// scale values (max)
		/// </summary>
		public float maxScale = 1F;

		#endregion
	}
}
