/*
 * Adds a float check that rejects NaN and both infinities.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public static class ExtensionHelper
	{
		public static bool HasValue(this float value)
		{
			return !float.IsNaN(value) && !float.IsInfinity(value);
		}
	}
}
