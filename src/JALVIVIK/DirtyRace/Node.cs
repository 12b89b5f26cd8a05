/*
 * Stores one path-search graph vertex: its edges, visit flag, back link, running cost and
 * estimate. CompareTo orders nodes by cost plus estimate and returns -1, 0 or 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Node : MonoBehaviour, IComparable
	{
		public int CompareTo(object obj)
		{
			Node node = (Node)obj;
			float num = this.cost + this.predict - (node.cost + node.predict);
			if (num == 0f)
			{
				return 0;
			}
			return (int)Mathf.Sign(num);
		}

		public List<Edge> edges = new List<Edge>();

		public bool seen;

		public Node path_from;

		public float cost;

		public float predict;

		public string connection;

		public bool next;

		public bool target;
	}
}
