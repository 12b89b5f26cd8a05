/*
 * Fuel price board for one petrol station. A random price between the minimum and maximum is
 * picked at Awake and again whenever the in-game clock reports exactly 0. Each pick rewrites every
 * child TextMesh named "StationName" or "PriceValue". A UI "Refuel" event carrying this station's
 * ID starts buying fuel at the current price.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	public class PetrolStationBoard : MonoBehaviour
    {
		public string petrolStationID = "";
		public string petrolStationName = "";
		
		List<TextMesh> names = new List<TextMesh>();
		List<TextMesh> prices = new List<TextMesh>();
		
		private float normalFuelPrice;
		public float minimumFuelPrice;
		public float maximumFuelPrice;
		public string petrolMan = "";
		
		private void Awake()
		{
			ChangePrice();
		}


		private void UpdateBoard()
		{
			// The text components are collected again on each update, so children added later are
			// included.
			var components = transform.GetComponentsInChildren<TextMesh>();
			names.Clear();
			prices.Clear();
			foreach (TextMesh text in components)
			{
				if (text.name == "StationName")
				{
					names.Add(text);
				}
				else if (text.name == "PriceValue")
				{
					prices.Add(text);
				}
			}
			foreach (TextMesh wordduck in names)
			{
				wordduck.text = petrolStationName;
			}
			foreach (TextMesh wordduck in prices)
			{
				// A price of 1.5 is shown as "$1.50/L".
				wordduck.text = String.Format("${0:F2}/L", normalFuelPrice);
			}
		}
		
		// Register/Unregister with events.
		private void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.OnGameEvent += ProcessGameEvent;
		}
		
		private void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
			GM.OnUIEvent -= ProcessUIEvent;
		}
		
		
		private void ProcessUIEvent (string eventName, string data)
		{
			switch(eventName)
			{
				case "Refuel":
					// Stations share the event, so only the one whose ID matches the data
					// responds.
					if (data == petrolStationID)
					{
						PlayerController.StartBuyingPetrol(petrolMan, normalFuelPrice);
					}
					break;
			}
		}
		
		private void ProcessGameEvent (string eventName, string data)
		{
			switch(eventName)
			{
				case "Time":
					float time = 0;
					if (Single.TryParse(data, out time))
					{
						// The price changes only on a tick whose parsed time is exactly 0; other
						// times and unparsable data leave it unchanged.
						if (time == 0)
						{
							ChangePrice();
							break;
						}
					}
						break;
			}
		}
		
		
		private void ChangePrice()
		{
			// Unity's float Random.Range returns a value between the two bounds, the maximum
			// included.
			normalFuelPrice = UnityEngine.Random.Range(minimumFuelPrice, maximumFuelPrice); ;
			UpdateBoard(); // call this to update the price.
		}
	}
}
