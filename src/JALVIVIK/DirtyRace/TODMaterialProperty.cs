using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	// A particle material whose tint follows the ambient light: nightColor at 0, dayColor at 1; defaultColor is the tint to restore.
	[System.Serializable]
	public struct TOD_MaterialProperty
	{
		public Material material;
		public Color dayColor;
		public Color nightColor;
		/// <summary>
		/// Not serialized, so it holds the default (0,0,0,0) until code sets it at runtime.
		/// </summary>
		[System.NonSerialized]
		public Color defaultColor;
	}
}
