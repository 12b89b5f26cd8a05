using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	// One load model of a cargo part: shown when the used space fits its capacity.
	[Serializable]
	public class CargoBox
	{
		public float capacity;
		public GameObject model;
	}
}
