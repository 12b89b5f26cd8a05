/*
 * Orders VComp items by their "id" data string, then by their "name" data string, then by larger
 * Modifier first, reading both strings through GM.Instance.
 */
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    class ItemComparer : IComparer<VComp>
    {
		public int Compare(VComp a, VComp b)
		{
			string aa = GM.Instance.GetVCompData("id", a);
			string bb = GM.Instance.GetVCompData("id", b);
			int i = string.Compare(aa, bb);
			if (i != 0)
			{
				return i;
			}
			else
			{
				string aaa = GM.Instance.GetVCompData("name", a);
				string bbb = GM.Instance.GetVCompData("name", b);
				i = string.Compare(aaa, bbb);
				if (i != 0)
				{
					return i;
				}
				else
				{
					// Larger Modifier sorts first: with a at 0.1 and b at 0.25, (0.25 − 0.1) × 100
					// = 15 puts a after b, while gaps under 0.005 round to 0 and count as equal.
					return Mathf.RoundToInt((b.Modifier - a.Modifier) *100f);
				}
			}

		} 
    }
}
