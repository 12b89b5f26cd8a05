/*
 * Holds the contents of one treasure spot. A TreasureItem describes one part: its brand, prefab
 * and allowed condition range, plus values taken from the loaded part, and it converts to and from
 * VProp. Init either restores the item list saved under "treasure.<object name>" or rolls new
 * contents by weighted draws from the treasures array, giving each item a random modifier inside
 * its condition range, then sorts by price and saves. When a "found_treasure" game event names
 * this object, the items that fit are moved into the player's car body or carried cargo and shown
 * in a Gift UI; items that do not fit stay saved for a later visit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	[Serializable]
	public struct TreasureItem
	{
		public Vehicle.Brand brand;
		public string prefab;
		public VComp.Condition conditionMin;
		public VComp.Condition conditionMax;
		/// <summary>
		/// These fields are filled by Init from the loaded part rather than in the inspector, and
		/// they are persisted through GetProp and SetProp.
		/// </summary>
		[NonSerialized] public VComponent component;
		[NonSerialized] public float modifier;
		[NonSerialized] public float price;
		[NonSerialized] public float mass;
		[NonSerialized] public float requiredSpace;

		public VProp GetProp()
		{
			VProp prop = new VProp();
			prop.SetString("brand", brand.ToString());
			prop.SetString("prefab", prefab);
			prop.SetString("component", component.ToString());
			prop.SetFloat("modifier", modifier);
			prop.SetFloat("price", price);
			prop.SetFloat("mass", mass);
			prop.SetFloat("requiredSpace", requiredSpace);
			return prop;
		}

		public void SetProp(VProp prop)
		{
			try
			{
				// If the brand or component string is missing or is not an enum name, Enum.Parse
				// throws and the catch ends the method, leaving every later field at its previous
				// value.
				brand = (Brand)Enum.Parse(typeof(Brand), prop.GetString("brand", ""));
				prefab = prop.GetString("prefab", prefab);
				component = (VComponent)Enum.Parse(typeof(VComponent), prop.GetString("component", ""));
				modifier = prop.GetFloat("modifier", modifier);
				price = prop.GetFloat("price", price);
				mass = prop.GetFloat("mass", mass);
				requiredSpace = prop.GetFloat("requiredSpace", requiredSpace);
			}
			catch(Exception)
			{

			}
		}
	}

	internal class TreasureComparer : System.Collections.Generic.IComparer<TreasureItem>
	{
		public int Compare(TreasureItem a, TreasureItem b)
		{
			// Sorts ascending by price; the difference is scaled by 100 and truncated, so prices
			// less than 0.01 apart compare equal (10.004 vs 10.0 gives 0.4, which becomes 0).
			return (int)((a.price - b.price) * 100.0f);
		}
	};

	public class Treasure : ScriptableObject
	{
		public TreasureItem[] items;
	}

	public class TreasureContainer : MonoBehaviour
	{
		public TreasureWeight[] treasures;
		public List<TreasureItem> items = new List<TreasureItem>();
		public int maxNumberOfDraws = 1;

		private string key
		{
			get
			{
				// The key depends on the GameObject name, which TreasureManager sets to the
				// treasure name.
				return String.Format("treasure.{0}", name);
			}
		}

		void Awake()
		{
		}

		void OnEnable()
		{
			GM.OnGameEvent += ProcessGameEvent;
		}

		void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}

		public void Init()
		{
			items.Clear();
			// A saved list takes priority over a new roll; if the saved data fails to deserialize,
			// the container stays empty and nothing is rolled.
			if (Profile.Instance.saveManager.HasKey(key))
			{
				byte[] data = Profile.Instance.saveManager.GetByteArray(key);

				VProp prop = new VProp();
				if (prop.Deserialize(data))
				{
					SetProp(prop);
					return;
				}
				return;
			}

			// The sum of all chances is the range for the weighted draw below.
			int i, sum = 0;
            for (i = 0; i < treasures.Length; i++)
            {
                sum += treasures[i].chance;
            }

            int times;
            // Number of treasures to draw: 1 gives 1, 2 gives 1 or 2 (the int upper bound is
            // exclusive), and a higher value gives 2 up to that maximum, e.g. 4 yields 2, 3 or 4.
            switch (maxNumberOfDraws)
            {
                case 1:
                    times = 1;
                    break;
                case 2:
                    times = UnityEngine.Random.Range(1, 3);
                    break;
                default:
                    times = UnityEngine.Random.Range(2, maxNumberOfDraws + 1);
                    break;
            }

            // selection prevents drawing the same Treasure asset twice, and epicFlag allows at
            // most one epic entry per roll.
            var selection = new System.Collections.Generic.HashSet<string>();
            var epicFlag = false;

            for (int j = 0; j < times; j++)
            {
                Treasure treasure = null;
                while (treasure == null)
                {
                    // Without this check the retry loop could spin forever once every entry is
                    // used, epic-blocked, empty or has zero chance.
                    if (!HasEligibleTreasure(selection, epicFlag))
                        break;
                    bool epic = false;
                    int n = 0;
                    // Weighted pick: with chances 5, 3 and 2 the sum is 10; idx 0-4 selects the
                    // first entry, 5-7 the second and 8-9 the third.
                    int idx = UnityEngine.Random.Range(0, sum);
                    for (i = 0; i < treasures.Length; i++)
                    {
                        n += treasures[i].chance;
                        if (idx < n)
                        {
                            treasure = treasures[i].treasure;
                            epic = treasures[i].epic;
                            break;
                        }
                    }
                    if (epic)
                    {
                        if (!epicFlag)
                        {
                            epicFlag = true;
                        }
                        else
                        {
                            // A second epic pick is discarded and the draw is repeated.
                            treasure = null;
                        }
                    }
                    if (treasure != null)
                    {
                        if (selection.Contains(treasure.name))
                        {
                            treasure = null;
                            continue;
                        }
                        // The name is recorded before the empty check, so an entry without items
                        // is never drawn again.
                        selection.Add(treasure.name);
                        if (treasure.items == null || treasure.items.Length == 0)
                        {
                            treasure = null;
                        }
                    }
                }

                // Drawing stops early when nothing eligible is left, so fewer than times treasures
                // may be chosen.
                if (treasure == null)
                    break;

                var len = treasure.items.Length;
                for (i = 0; i < len; i++)
                {
                    var treasureItem = treasure.items[i];
                    // The prefab is loaded only to read its stats and is destroyed afterwards; an
                    // item whose prefab fails to load is skipped.
                    VComp part = VFactory.LoadPrefab(treasureItem.prefab, treasureItem.brand.ToString());
                    if (part != null)
                    {
                        treasureItem.modifier = 0.0f;
                        // COUNT is used as the start value so that the modifier is drawn at least
                        // once when COUNT lies outside the item's range; new modifiers are drawn
                        // until CalculateCondition falls between conditionMin and conditionMax.
                        var condition = VComp.Condition.COUNT;
                        while (condition < treasureItem.conditionMin || condition > treasureItem.conditionMax)
                        {
                            treasureItem.modifier = UnityEngine.Random.Range(0.0f, 1.0f);
                            condition = part.CalculateCondition(treasureItem.modifier);
                        }
                        // The rolled modifier is applied to the part before its space, sell price,
                        // mass and id are copied into the item.
                        part.Modifier = treasureItem.modifier;
                        treasureItem.requiredSpace = part.requiredSpace;
                        treasureItem.price = part.SellPrice;
                        treasureItem.mass = part.mass;
                        treasureItem.component = part.Id;

                        items.Add(treasureItem);

                        UnityEngine.GameObject.Destroy(part.gameObject);
                    }
                }
            }

            // Ascending order lets the pickup loop, which walks from the end, try the most
            // expensive items first.
            items.Sort(new TreasureComparer());

            // The new roll is saved at once so the next Init restores it instead of rolling again.
            VProp prp = GetProp();
			Profile.Instance.saveManager.SetByteArray(key, prp.Serialize());
		}

		void ProcessGameEvent(string eventName, string data)
		{
			if (eventName == "found_treasure")
			{
				// The event data must match this GameObject's name exactly.
				if (data == name)
				{
					Driver driver = GM.Instance.Player;
                    // An empty container only shows a dialog; the treasure counter is not
                    // increased.
                    if (items.Count == 0)
					{
						GM.Instance.Dialog(driver.Name, "treasue_empty");
						return;
					}

					Body body = null;
					Cargo cargo = null;
					CarLogic car = null;
					// In a car, items go to its root "Body"; on foot, to a Cargo component found
					// under the avatar.
					if (driver != null)
					{
						car = driver.car;
						if (car != null)
							body = (Body)car.Get("Body", "Root");
						else
							cargo = (Cargo)VFactory.FindComponentDown("Cargo", driver.Avatar.transform);
					}

					if (driver == null || (body == null && cargo == null))
						return;

					
					// Remaining capacity, e.g. capacity 100 with a cargo mass of 70 leaves 30.
					float maxcm = 0.0f;
					float maxcs = 0.0f;
					if (car != null)
					{
						maxcm = car.CargoMassCapacity - body.cargoMass;
						maxcs = car.CargoSpaceCapacity - body.cargoSpaceUsed;
					}
					else
					{
						maxcm = cargo.cargoMassCapacity - cargo.cargoMass;
						maxcs = cargo.cargoSpaceCapacity - cargo.cargoSpaceUsed;
					}

					bool uimode = false;
					float addM = 0f;
					float addS = 0f;
					GameObject gameObject = null;
					Gift gift = null;
					if (items.Count > 0)
					{
						// Walking backwards keeps RemoveAt(j) from shifting unvisited entries; an
						// item that does not fit is skipped and a smaller one may still fit, e.g.
						// with 30 free, masses 40, 20 and 15 take only the 20.
						for (int j = items.Count - 1; j >= 0; j--)
						{
							TreasureItem item = items[j];
							if (item.mass <= maxcm && item.requiredSpace <= maxcs)
							{
								var part = VFactory.Instance.CreatePart(item.component.ToString(), item.prefab, item.brand.ToString());
								if (part != null)
								{
									part.Modifier = item.modifier;

									if (gameObject == null)
									{
										// The Gift UI is created lazily, on the first part that is
										// actually created.
										gameObject = GM.Instance.CreateUI("Gift", 210);
										gift = gameObject.GetComponent<Gift>();
										if (gift != null)
										{
											gift.SetTitle("common.treasure.found");
										}
									}

									if (gift != null)
										gift.AddItem(part);

									maxcm -= item.mass;
									maxcs -= item.requiredSpace;

									addM += item.mass;
									addS += item.requiredSpace;

									// Each non-null subpart is added to the body or cargo by
									// serial and saved; uimode is set only when at least one was
									// stored.
									foreach (var p in part.Parts)
									{
										if (p != null)
										{
											if (body != null)
											{
												body.AddItem(p.serial.ToString());
											}
											else
											{
												cargo.AddItem(p.serial.ToString());
											}
											uimode = true;
											VFactory.Instance.Save(p, false);
										}
									}

									// The created part object is destroyed once its subparts are
									// recorded, and the item leaves the list.
									UnityEngine.GameObject.Destroy(part.gameObject);
									items.RemoveAt(j);
								}
							}
						}
					}
					// The mass and space totals are applied once, after the loop; a car has its
					// weight recalculated, while a driver on foot saves the cargo.
					if (uimode)
					{
						if (body != null)
						{
							body.cargoMass += addM;
							body.cargoSpaceUsed += addS;
							body.UpdateCargoVisibility(body.cargoSpaceUsed);
							car.SetWeight();
						}
						else
						{
							cargo.cargoMass += addM;
							cargo.cargoSpaceUsed += addS;
							driver.SaveCargo();
						}
					}

					if (uimode)
					{
						Profile.Instance.Save();

						if (gift != null)
							gift.FinalizeUI();
					}

					if (items.Count > 0)
					{
						GM.Instance.Dialog(driver.Name, "treasue_need_more_cargo");
					}
					// The counter grows on every opening of a non-empty container, even if nothing
					// fitted.
					++Profile.Instance.numberOfTreasures;

					// Whatever remains is saved under this container's key so a later visit finds
					// it.
					VProp prop = GetProp();
					Profile.Instance.saveManager.SetByteArray(key, prop.Serialize());
					Profile.Instance.Save();
				}
			}
		}

		/// <summary>
		/// Mirrors the rejection rules of the draw loop in Init: true if any entry could still be
		/// accepted.
		/// </summary>
		private bool HasEligibleTreasure(HashSet<string> selection, bool epicFlag)
		{
			for (int k = 0; k < treasures.Length; k++)
			{
				var t = treasures[k];
				if (t.chance <= 0 || t.treasure == null)
					continue;
				if (t.epic && epicFlag)
					continue;
				if (selection.Contains(t.treasure.name))
					continue;
				if (t.treasure.items == null || t.treasure.items.Length == 0)
					continue;
				return true;
			}
			return false;
		}

		void SetProp(VProp newProp)
		{
			items.Clear();
			// Entries are stored under the keys "0" to "count-1"; missing or empty entries are
			// skipped, so the list may be shorter than count.
			int count = newProp.GetInt("count");
			for (int i = 0; i < count; i++)
			{
				string key = i.ToString();
				byte [] bytes = newProp.GetByteArray(key);
				if (bytes != null && bytes.Length > 0)
				{
					TreasureItem item = new TreasureItem();
					VProp prop = new VProp();
					prop.Deserialize(bytes);
					item.SetProp(prop);
					items.Add(item);
				}
			}
		}

		public VProp GetProp()
		{
			VProp prop = new VProp();
			// The count written is items.Count even when an item's serialized bytes are null and
			// not stored.
			prop.SetInt("count", items.Count);

			for (int i = 0; i < items.Count; i++)
			{
				string key = i.ToString();
				var pp = items[i].GetProp();
				byte[] sample = pp.Serialize();

				if (sample != null)
					prop.SetByteArray(key, sample);
			}
			return prop;
		}
	}
}
