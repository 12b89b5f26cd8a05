/*
 * Keeps a list of ads read from localization-backed INI configs, lays out each newspaper issue,
 * and handles buying ads, expiring them and wearing down a bought car. The constructor loads the
 * base config with clearing, appends any DLC configs, then calls Randomize. Randomize fills the
 * content slots, reshuffles the ads and moves required ads to the front. GetAds, BuyItem and
 * ExpireOneItem then read and change the statuses of that shared list. Randomize resets
 * expiredItems and per-ad flags, so each issue starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Newspaper
	{
				/// <summary>
				/// The ads list has to exist before ParseConfig runs, because ParseConfig clears it
				/// and adds to it. DLC parsing passes false because Randomize runs right after and
				/// already reshuffles everything.
				/// </summary>
				public Newspaper(string configFile)
		{
			this.ads = new List<Ad>();
			this.itemsPerCategory.Clear();
			this.content.Clear();
			// The int overload excludes its upper bound, so nextIssue is 0 to 3.
			this.nextIssue = UnityEngine.Random.Range(0, 4);
			this.ParseConfig(configFile, true);
			this.ParseDLC(false);
			this.Randomize();
		}

		/// <summary>
		/// Only DLC config paths not already in parsedDLCs are parsed, and only by file name, with
		/// clearData false so their ads are appended. Randomize runs only when the caller forces it
		/// and at least one new config was actually read.
		/// </summary>
		public void ParseDLC(bool forceRandomize = false)
		{
			bool parsedNewConfig = false;
			foreach (string dlcConfigPath in DLCManager.Instance.GetNewspaperConfigs())
			{
				if (!this.parsedDLCs.Contains(dlcConfigPath))
				{
					this.parsedDLCs.Add(dlcConfigPath);
					this.ParseConfig(Path.GetFileName(dlcConfigPath), false);
					parsedNewConfig = true;
				}
			}
			if (forceRandomize && parsedNewConfig)
			{
				this.Randomize();
			}
		}

		~Newspaper()
		{
			this.ads.Clear();
			this.ads = null;
		}

		/// <summary>
		/// Returns false for an empty name or when the resource can't be loaded. Otherwise it
		/// returns true only if every key in this file's localization section produced an ad.
		/// Included files are parsed first and appended, and adCountBefore is taken after them, so
		/// their ads don't count toward this file's result.
		/// </summary>
		public bool ParseConfig(string configFile, bool clearData = true)
		{
			if (configFile == null || configFile.Length == 0)
			{
				return false;
			}
			// Only the top-level call clears. Included and DLC configs pass false so they append.
			if (clearData)
			{
				this.ads.Clear();
			}
			if (!I18n.Instance.HasResource(configFile) && !I18n.Instance.AddResource(configFile))
			{
				return false;
			}
			string includesKey = string.Format("common.includes.{0}", configFile);
			if (I18n.Instance.ContainsKey(includesKey))
			{
				string[] includedConfigs = I18n.Instance.Get(includesKey).Split(',', StringSplitOptions.None);
				foreach (string includedConfig in includedConfigs)
				{
					if (includedConfig.Length > 0)
					{
						this.ParseConfig(includedConfig.Trim(), false);
					}
				}
			}
			Dictionary<string, string> cfg = new Dictionary<string, string>();
			IniParser.Parse(ref cfg, this.dataPath + configFile, configFile, false);
			// The keys of the localization resource decide which ads exist. The INI only supplies
			// their fields.
			string[] adKeys = I18n.Instance.Keys(configFile);
			int adKeyCount = adKeys.Length;
			int adCountBefore = this.ads.Count;
			foreach (string adKey in adKeys)
			{
				string keyPrefix = configFile + "." + adKey;
				// A field that throws, such as an empty or malformed price, drops only this ad.
				// The count check at the end then makes the call return false.
				try
				{
					Ad ad = new Ad();
					ad.id = keyPrefix;
					string cfgValue = this.Get(ref cfg, keyPrefix, "blueprint");
					if (!string.IsNullOrEmpty(cfgValue))
					{
						// Split without trimming, so spaces after commas stay in the entries.
						string[] blueprints = cfgValue.Split(',', StringSplitOptions.None);
						ad.blueprints = blueprints;
					}
					cfgValue = this.Get(ref cfg, keyPrefix, "items");
					if (!string.IsNullOrEmpty(cfgValue))
					{
						string[] items = cfgValue.Split(',', StringSplitOptions.None);
						ad.items = items;
					}
					if (ad.items.Length == 0 && ad.blueprints.Length == 0)
					{
					}
					ad.Title = string.Format("{0}.title", keyPrefix);
					ad.Text = string.Format("{0}.text", keyPrefix);
					ad.category = this.Get(ref cfg, keyPrefix, "category").ToEnum<Ad.Category>();
					if (!this.itemsPerCategory.ContainsKey(ad.category))
					{
						this.itemsPerCategory[ad.category] = 0;
					}
					Dictionary<Ad.Category, int> dictionary = this.itemsPerCategory;
					Ad.Category category = ad.category;
					dictionary[category]++;
					ad.brand = this.Get(ref cfg, keyPrefix, "brand");
					ad.model = this.Get(ref cfg, keyPrefix, "model");
					// With the invariant culture, "12.5" parses as 12.5 whatever the player's
					// locale. An empty price throws FormatException, which the catch below
					// handles.
					ad.price = float.Parse(this.Get(ref cfg, keyPrefix, "price"), CultureInfo.InvariantCulture);
					ad.status = Ad.Status.Available;
					ad.modifier = 1f;
					cfgValue = this.Get(ref cfg, keyPrefix, "modifier");
					if (!string.IsNullOrEmpty(cfgValue))
					{
						ad.modifier = float.Parse(cfgValue, CultureInfo.InvariantCulture);
					}
					this.ads.Add(ad);
				}
				catch (Exception)
				{
				}
			}
			return this.ads.Count - adCountBefore == adKeyCount;
		}

		/// <summary>
		/// First pass returns the first ad whose modifier is at least the requested one and whose
		/// items contain the part's name with a matching brand. If none is found, it retries once
		/// with 0, which accepts any ad with a modifier of 0 or more. For example, a request for 1
		/// with only a 0.8 ad misses, then the retry returns that ad.
		/// </summary>
		public Ad Get(JALVIVIK.Vehicle.VComp comp, float modifier = 1f)
		{
			foreach (Ad ad in this.ads)
			{
				if (ad.modifier >= modifier)
				{
					foreach (string itemName in ad.items)
					{
						if (comp.name == itemName && comp.Brand.ToString() == ad.brand)
						{
							return ad;
						}
					}
				}
			}
			if (modifier > 0f)
			{
				return this.Get(comp, 0f);
			}
			return null;
		}

		public Ad Get(string id)
		{
			if (this.ads == null)
			{
				return null;
			}
			foreach (Ad ad in this.ads)
			{
				if (ad.id == id)
				{
					return ad;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null for a count of 0. A count of -1 means all ads. Ads come back in the current
		/// list order, so required ads that Randomize put in front come first. Any other negative
		/// count never matches the break check and also returns every match.
		/// </summary>
		public Ad[] GetAds(Ad.Category category = Ad.Category.Any, int numberOfAds = -1)
		{
			if (this.ads == null || numberOfAds == 0)
			{
				return null;
			}
			if (numberOfAds == -1)
			{
				numberOfAds = this.ads.Count;
			}
			List<Ad> selectedAds = new List<Ad>();
			if (selectedAds.Count < numberOfAds)
			{
				foreach (Ad ad in this.ads)
				{
					if (category == Ad.Category.Any || category == ad.category)
					{
						// IsValidToUse can set a car ad to NotAvailable as a side effect, so
						// calling this changes statuses.
						if (!selectedAds.Contains(ad) && this.IsValidToUse(ad))
						{
							selectedAds.Add(ad);
							if (selectedAds.Count == numberOfAds)
							{
								break;
							}
						}
					}
				}
			}
			return selectedAds.ToArray();
		}

		/// <summary>
		/// Outside play mode every ad counts as valid. Non-car ads are always valid in play mode
		/// too. A car ad is rejected if it is already NotAvailable. It is also rejected, and marked
		/// NotAvailable, when one of its items is a car the player owns, the current mission car or
		/// the tow target, unless it is Sold.
		/// </summary>
		public bool IsValidToUse(Ad a)
		{
			if (!Application.isPlaying)
			{
				return true;
			}
			byte[] byteArray = Profile.Instance.saveManager.GetByteArray("towPlaceToFind", null);
			JALVIVIK.Vehicle.VProp config = new JALVIVIK.Vehicle.VProp();
			string towCarName = "";
			if (config.Deserialize(byteArray))
			{
				towCarName = config.GetString("car", towCarName);
			}
			string missionCarName = "";
			Mission mission = MissionControl.Instance.Mission;
			if (mission != null)
			{
				missionCarName = mission.missionCar;
			}
			if (a.category == Ad.Category.Newcar || a.category == Ad.Category.Usedcar)
			{
				if (a.status == Ad.Status.NotAvailable)
				{
					return false;
				}
				string[] items = a.items;
				for (int i = 0; i < items.Length; i++)
				{
					string itemName = items[i];
					if ((GM.Instance.Player.HasCar(itemName) || itemName == missionCarName || itemName == towCarName) && a.status != Ad.Status.Sold)
					{
						a.status = Ad.Status.NotAvailable;
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Issue layout goes in content. The cover is nextIssue plus 1, so 1 to 4. The bottom-left
		/// news is 0 or 1. Two top-left slots each get a news index.
		/// </summary>
		public void Randomize()
		{
			this.lastRefresh = UnityEngine.Time.time;
			// Resetting this count lets ExpireOneItem expire up to 150 ads again in the new issue.
			this.expiredItems = 0;
			this.content.Clear();
			this.content["cover"] = this.nextIssue + 1;
			this.content["news_left_bottom"] = UnityEngine.Random.Range(0, 2);
			List<int> dlcNewsIndices = new List<int>();
			List<int> regularNewsIndices = new List<int>();
			// Values 0 to 2 stand for news about DLCs that haven't been purchased. If all three
			// are owned, no DLC news can appear.
			if (!DLCManager.Instance.IsPurchased("turbo"))
			{
				dlcNewsIndices.Add(0);
			}
			if (!DLCManager.Instance.IsPurchased("convertible"))
			{
				dlcNewsIndices.Add(1);
			}
			if (!DLCManager.Instance.IsPurchased("vision"))
			{
				dlcNewsIndices.Add(2);
			}
			for (int i = 0; i < 5; i++)
			{
				regularNewsIndices.Add(i);
			}
			bool canShowDlcNews = dlcNewsIndices.Count != 0;
			for (int j = 0; j < 2; j++)
			{
				// Range(0,10) is 0 to 9, so values up to 3 give a 4 in 10 chance. At most one DLC
				// slot appears per issue because the flag is cleared after use.
				if (canShowDlcNews && UnityEngine.Random.Range(0, 10) <= 3)
				{
					int index = UnityEngine.Random.Range(0, dlcNewsIndices.Count);
					this.content[string.Format("news_left_top_{0}", j)] = dlcNewsIndices[index];
					canShowDlcNews = false;
				}
				else
				{
					int index2 = UnityEngine.Random.Range(0, regularNewsIndices.Count);
					// Regular news is offset by 100 to keep it apart from DLC values 0 to 2, so
					// regular index 3 is stored as 103. Removing the index prevents the same news
					// appearing twice.
					this.content[string.Format("news_left_top_{0}", j)] = regularNewsIndices[index2] + 100;
					regularNewsIndices.RemoveAt(index2);
				}
			}
			int k = this.nextIssue;
			// The reroll repeats until the value differs, so the next issue's cover never matches
			// this one.
			while (k == this.nextIssue)
			{
				this.nextIssue = UnityEngine.Random.Range(0, 4);
			}
			// An empty ad list gives null, and the method returns with the ads left untouched.
			int[] randomNumber = this.GetRandomNumber(0, this.ads.Count - 1, this.ads.Count);
			if (randomNumber == null)
			{
				return;
			}
			List<Ad> shuffledAds = new List<Ad>();
			foreach (int index3 in randomNumber)
			{
				shuffledAds.Add(this.ads[index3]);
			}
			foreach (Ad ad in shuffledAds)
			{
				ad.favorite = false;
				ad.inNewspaper = false;
				ad.status = Ad.Status.Available;
				// A used car's counter counts down one per issue, and the ad stays hidden while it
				// is above zero. A counter of 3 becomes 2 and the ad stays NotAvailable. A counter
				// of 1 becomes 0 and the ad is Available.
				if (ad.category == Ad.Category.Usedcar)
				{
					if (ad.counter > 0)
					{
						ad.counter--;
					}
					if (ad.counter > 0)
					{
						ad.status = Ad.Status.NotAvailable;
					}
				}
				else
				{
					ad.counter = 0;
				}
			}
			this.ads = shuffledAds;
			List<string> requiredAdIds = new List<string>();
			if (GM.Instance != null && GM.Instance.Player != null)
			{
				Job job = GM.Instance.Player.job;
				if (job != null)
				{
					requiredAdIds.AddRange(job.requiredAds);
				}
			}
			Mission mission = MissionControl.Instance.Mission;
			if (mission != null)
			{
				requiredAdIds.AddRange(mission.requiredCars);
				requiredAdIds.AddRange(mission.requiredParts);
			}
			// Each found required ad is moved to index 0, so the last one processed ends up first.
			foreach (string requiredAdId in requiredAdIds)
			{
				Ad requiredAd = this.Get(requiredAdId);
				if (requiredAd != null)
				{
					int requiredAdIndex = shuffledAds.IndexOf(requiredAd);
					if (requiredAdIndex != -1)
					{
						shuffledAds.RemoveAt(requiredAdIndex);
						shuffledAds.Insert(0, requiredAd);
					}
				}
			}
			this.ads = shuffledAds;
		}

		/// <summary>
		/// Caps the count at the size of the range and returns null below 1. The pool is min to
		/// min+count-1, so the result is a random permutation of those values. For example, min 0,
		/// max 4 and count 3 gives an order of {0,1,2}.
		/// </summary>
		public int[] GetRandomNumber(int min, int max, int numberOfItems)
		{
			if (max + 1 - min < numberOfItems)
			{
				numberOfItems = max + 1 - min;
			}
			if (numberOfItems < 1)
			{
				return null;
			}
			int[] randomNumbers = new int[numberOfItems];
			List<int> remainingNumbers = new List<int>();
			for (int i = 0; i < numberOfItems; i++)
			{
				remainingNumbers.Add(min + i);
			}
			for (int j = 0; j < numberOfItems; j++)
			{
				int pickedNumber = remainingNumbers[UnityEngine.Random.Range(0, remainingNumbers.Count)];
				randomNumbers[j] = pickedNumber;
				remainingNumbers.Remove(pickedNumber);
			}
			return randomNumbers;
		}

		/// <summary>
		/// Checks run in this order: mission veto, then free parking and the car limit for car ads,
		/// then sold, then expired, then price. On success the ad is only marked Sold and an event
		/// is raised. No balance change happens here.
		/// </summary>
		public void BuyItem(string id)
		{
			Ad ad = this.Get(id);
			if (ad != null)
			{
				Mission mission = MissionControl.Instance.Mission;
				if (mission != null && !mission.AllowToBuy(ad, true))
				{
					AudioManager.Instance.PlaySound("sfx.ui.fail", 0f);
					return;
				}
				if ((ad.category == Ad.Category.Usedcar || ad.category == Ad.Category.Newcar) && (!ParkingManager.Instance.HasFreeParkingAtCharlie() || GM.Instance.Player.CarList.Count >= GM.Instance.Player.maxNumberOfCars))
				{
					this.SendAnalyticsEvent(ad, false, "no_more_parkingplace");
					AudioManager.Instance.PlaySound("sfx.ui.fail", 0f);
					GM.Instance.Dialog(GM.Instance.Player.Name, "max_cars_owned", true, 0f);
					return;
				}
				if (ad.status == Ad.Status.Sold)
				{
					this.SendAnalyticsEvent(ad, false, "soldout");
					AudioManager.Instance.PlaySound("sfx.ui.fail", 0f);
					GM.Instance.Dialog("drivers.charlie.name".i18n(), "item_soldout", true, 0f);
					return;
				}
				if (ad.status == Ad.Status.ExpiredHidden || ad.status == Ad.Status.Expired)
				{
					// A hidden expiry becomes a visible Expired status once the player tries to
					// buy the ad.
					ad.status = Ad.Status.Expired;
					this.SendAnalyticsEvent(ad, false, "expired");
					AudioManager.Instance.PlaySound("sfx.ui.fail", 0f);
					GM.Instance.Dialog("drivers.seller.name".i18n(), "item_expired", true, 0f);
					return;
				}
				if (ad.price > GM.Instance.Player.Balance)
				{
					this.SendAnalyticsEvent(ad, false, "not_enough_money");
					AudioManager.Instance.PlaySound("sfx.ui.fail", 0f);
					GM.Instance.Message("message.unsufficient", 0f);
					return;
				}
				this.SendAnalyticsEvent(ad, true, "");
				ad.status = Ad.Status.Sold;
				GM.Instance.Event(GameEventType.UI, "newspaper_buy_ad", id, 0f);
			}
		}

		/// <summary>
		/// Picks random ads until it finds one that is shown in the newspaper, Available, and not
		/// required by the job or mission. It hides that ad as expired. It gives up after 501 tries
		/// and does nothing once 150 ads have expired this issue.
		/// </summary>
		public void ExpireOneItem()
		{
			if (this.ads == null || this.ads.Count == 0 || this.ads.Count == this.expiredItems || this.expiredItems >= 150)
			{
				return;
			}
			int attempts = 0;
			for (;;)
			{
				Ad ad = this.ads[UnityEngine.Random.Range(0, this.ads.Count)];
				Job job = GM.Instance.Player.job;
				if (job == null || !job.requiredAds.Contains(ad.id))
				{
					Mission mission = MissionControl.Instance.Mission;
					if (mission == null || (Array.IndexOf<string>(mission.requiredCars, ad.id) < 0 && Array.IndexOf<string>(mission.requiredParts, ad.id) < 0))
					{
						if (ad.inNewspaper && ad.status == Ad.Status.Available)
						{
							ad.status = Ad.Status.ExpiredHidden;
							this.expiredItems++;
							return;
						}
					}
				}
				if (attempts++ == 500)
				{
					return;
				}
			}
		}

		/// <summary>
		/// A name containing "wreck", in any case, gets the heavier damage rules. Fuel is set to 5
		/// to 50 percent of its maximum. Water loses up to 10 percent and skips damage. Oil and the
		/// battery lose some level and can still be damaged. The listed body and trim parts get no
		/// damage.
		/// </summary>
		public void ModifyCar(JALVIVIK.Vehicle.CarLogic car)
		{
			bool isWreck = false;
			if (car.name.ToLower(CultureInfo.InvariantCulture).IndexOf("wreck") >= 0)
			{
				isWreck = true;
			}
			foreach (JALVIVIK.Vehicle.VComp vcomp in car.parts)
			{
				float damageRoll = UnityEngine.Random.Range(0f, 1f);
				float damageChance = 0.25f;
				if (vcomp.Id == JALVIVIK.Vehicle.VComponent.Stats)
				{
					continue;
				}
				if (vcomp.Id == JALVIVIK.Vehicle.VComponent.Fuel)
				{
					JALVIVIK.Vehicle.Fuel fuel = (JALVIVIK.Vehicle.Fuel)vcomp;
					fuel.Amount = UnityEngine.Random.Range(fuel.maxAmount * 0.05f, fuel.maxAmount * 0.5f);
					continue;
				}
				if (vcomp.Id == JALVIVIK.Vehicle.VComponent.Oil)
				{
					JALVIVIK.Vehicle.Oil oil = (JALVIVIK.Vehicle.Oil)vcomp;
					oil.Amount -= UnityEngine.Random.Range(0f, oil.MaxAmount * 0.1f);
				}
				else if (vcomp.Id == JALVIVIK.Vehicle.VComponent.Water)
				{
					JALVIVIK.Vehicle.Water water = (JALVIVIK.Vehicle.Water)vcomp;
					water.Amount -= UnityEngine.Random.Range(0f, water.maxAmount * 0.1f);
					continue;
				}
				else if (vcomp.Id == JALVIVIK.Vehicle.VComponent.Battery)
				{
					((JALVIVIK.Vehicle.Battery)vcomp).ChargeLevel -= UnityEngine.Random.Range(0f, 0.1f);
				}
				else if (vcomp.Id == JALVIVIK.Vehicle.VComponent.Stats || vcomp.Id == JALVIVIK.Vehicle.VComponent.Mirror || vcomp.Id == JALVIVIK.Vehicle.VComponent.Frame || vcomp.Id == JALVIVIK.Vehicle.VComponent.Numberplate || vcomp.Id == JALVIVIK.Vehicle.VComponent.Fuel || vcomp.Id == JALVIVIK.Vehicle.VComponent.Water || vcomp.Id == JALVIVIK.Vehicle.VComponent.Bumper || vcomp.Id == JALVIVIK.Vehicle.VComponent.Window || vcomp.Id == JALVIVIK.Vehicle.VComponent.Body)
				{
					continue;
				}
				float modifier = vcomp.Modifier;
				if (isWreck)
				{
					if (vcomp.Id == JALVIVIK.Vehicle.VComponent.Motor || vcomp.Id == JALVIVIK.Vehicle.VComponent.Supercharger)
					{
						damageChance = 0.3f;
					}
					else
					{
						damageChance = 0.1f;
					}
					// For a wreck, motors and superchargers have a 30 percent chance of heavy
					// damage, other parts 10 percent. Otherwise a roll under 0.4 lowers the part.
					// For example, modifier 1 and roll 0.35 give 1 - 0.175 = 0.825, clamped
					// between maxDamage+0.08 and 1.
					if (damageRoll < damageChance)
					{
						vcomp.Modifier = UnityEngine.Random.Range(0.1f, vcomp.maxDamage);
					}
					else if (damageRoll < 0.4f)
					{
						vcomp.Modifier = Mathf.Clamp(modifier - damageRoll / 2f, vcomp.maxDamage + 0.08f, 1f);
					}
				}
				else if (damageRoll < damageChance && vcomp.Id != JALVIVIK.Vehicle.VComponent.Suspension && vcomp.Id != JALVIVIK.Vehicle.VComponent.Tire && vcomp.Id != JALVIVIK.Vehicle.VComponent.SwayBar && vcomp.Id != JALVIVIK.Vehicle.VComponent.AntiRollBar)
				{
					float wearAmount = UnityEngine.Random.Range(0f, 0.1f);
					vcomp.Modifier = Mathf.Max(modifier - wearAmount, vcomp.maxRepairDamage + 0.05f);
					if (vcomp.Modifier > modifier)
					{
						vcomp.Modifier = modifier;
					}
				}
			}
			JALVIVIK.Vehicle.VFactory.Instance.Save(car);
			Profile.Instance.Save();
		}

		private void SendAnalyticsEvent(Ad ad, bool success, string reason = "")
		{
		}

		/// <summary>
		/// Returns the trimmed value for "&lt;prefix&gt;.&lt;postfix&gt;", or an empty string when
		/// the key is absent.
		/// </summary>
		private string Get(ref Dictionary<string, string> dict, string keyPrefix, string keyPostfix)
		{
			string key = string.Format("{0}.{1}", keyPrefix, keyPostfix);
			if (dict.ContainsKey(key))
			{
				return dict[key].Trim();
			}
			return "";
		}

		/// <summary>
		/// Game time, from Time.time, when Randomize last ran.
		/// </summary>
		public float lastRefresh;

		/// <summary>
		/// Cover index, 0 to 3, that the next Randomize will show.
		/// </summary>
		public int nextIssue;

		/// <summary>
		/// The current order matters, because GetAds walks it from the front. Randomize replaces
		/// the whole list.
		/// </summary>
		private List<Ad> ads;

		public int activePage;

		/// <summary>
		/// Full DLC config paths already parsed, so ParseDLC reads each one only once.
		/// </summary>
		private HashSet<string> parsedDLCs = new HashSet<string>();

		private string dataPath = "Localization/Common/data_";

		/// <summary>
		/// Counts build up across every ParseConfig call. Only the constructor clears them.
		/// </summary>
		private Dictionary<Ad.Category, int> itemsPerCategory = new Dictionary<Ad.Category, int>();

		/// <summary>
		/// Maps a slot name, such as "cover" or "news_left_top_0", to the index Randomize chose for
		/// it.
		/// </summary>
		public Dictionary<string, int> content = new Dictionary<string, int>();

		/// <summary>
		/// Ads hidden as expired in this issue. ExpireOneItem stops at 150.
		/// </summary>
		public int expiredItems;
	}
}
