/*
 * Each frame, removes at most one child, the first in order, while children exceed maxCount.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class SkidmarkManager : MonoBehaviour
	{
		public int maxCount = 500;
		public int count;

		private void Update()
		{
			this.count = this.transform.childCount;
			if (this.transform.childCount > this.maxCount) {
				GameObject.Destroy(this.transform.GetChild(0).gameObject);
			}
		}
	}
}
