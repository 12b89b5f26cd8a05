/*
 * Holds a list of item strings plus cargo mass and space figures, and round-trips them through
 * VProp with the items joined by commas. An item containing a comma is read back as several items.
 */
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable 0649

namespace JALVIVIK.Vehicle {
	/// <summary>
	/// Cargo for vehciles. Does not incrase weight of vehicle.
	/// </summary>
	public class Cargo : VComp {
		#region static methods
		#endregion

		#region vars
		public float cargoSpaceUsed;
		public float cargoMass;
		public float cargoMassCapacity;
		public float cargoSpaceCapacity;

		private List<string> cargoContent = new List<string>(); 
		#endregion

		#region public and private methods
		public void ClearCargo() {
			cargoContent.Clear();
			cargoMass = 0;
			cargoSpaceUsed = 0;
		}

		/// <summary>
		/// Adding an item leaves cargoMass and cargoSpaceUsed unchanged, so callers keep those in
		/// step themselves.
		/// </summary>
		public void AddItem(string item) { 
			cargoContent.Add(item);
		}

		public string[] GetContent() {
			return cargoContent.ToArray();
		}

		public override void SetProp(VProp newProp) {
			
			try {
				base.SetProp(newProp);
				string cargoString = newProp.GetString("cargoContent", "");
				// An empty or absent string clears the list instead of producing one empty item.
				if(cargoString.Length == 0) {
					cargoContent.Clear();
				} else {
					// This replaces the list instance, so arrays from earlier GetContent calls
					// stay unchanged.
					cargoContent = new List<string>(cargoString.Split(','));
				}
				// The mass and space values fall back to the current ones if their keys are
				// absent. An exception part-way leaves earlier fields already applied.
				cargoMass = newProp.GetFloat("cargoMass", cargoMass);
				cargoSpaceUsed = newProp.GetFloat("cargoSpaceUsed", cargoSpaceUsed);
			} catch {
			}
		}

		public override VProp GetProp() {
			VProp prop = base.GetProp();
			string itemString = string.Join(",", cargoContent.ToArray());
			prop.SetString("cargoContent", itemString);
			prop.SetFloat("cargoMass", cargoMass);
			prop.SetFloat("cargoSpaceUsed", cargoSpaceUsed);
			return prop;
		}
		#endregion
	}
}
