/*
 * Runs a single repair job. The constructor picks a random car, makes it the player's active car
 * and spawns the header panel. Set then loads a job definition from localized text keys, damages
 * the listed components, collects the newspaper ads needed for replacements and swaps the player's
 * balance for a computed budget. IsFinished checks the repair, and Done or Cancel put back the
 * player's own car and saved balance. The static ProcessUIEvent drives this from dialog events,
 * and a static queue shared by all jobs keeps recent blueprints from repeating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using JALVIVIK;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// One instance lives in player.job from a successful job_accept until Done or Cancel.
	/// </summary>
	public class Job
	{		
		/// <summary>
		/// Ids of newspaper ads the player needs to buy replacement parts; AddComponents fills it
		/// for replaced components and GetRequiredBudget adds their prices to the budget.
		/// </summary>
		public List<string> requiredAds;

		private string id;
		private List<string> components;
		public string text;
		public string hint;
		private CarLogic car;
		public double budget;
		public double workfee;
		public double bonus;
		private Driver player;
		private string playerCar;
		/// <summary>
		/// Balance the player had before the job; Set overwrites it right before handing out the
		/// budget, and Done and Cancel restore it.
		/// </summary>
		private double playerBalance;
		private string customer;
		private JobHeader header;
		/// <summary>
		/// True when the car comes only from npcCars with the PERFECT preset; IsAvailableForCar
		/// accepts only jobs whose npc flag equals this.
		/// </summary>
		private bool npcmode;
		/// <summary>
		/// Blueprint of the chosen car; the constructor also compares it with each driver's
		/// localized car keys to choose the customer.
		/// </summary>
		private string blueprint;
		/// <summary>
		/// Size of the recent-blueprint window: npcCars has 11 entries and cars 54, so min is 11
		/// and (int)(11 * 0.9f) gives 9.
		/// </summary>
		private int lastCarsLimit;

		public string Id { get { return id; } }
		public CarLogic Car { get { return car; } }

		public Job(Transform tr)
		{
			lastCarsLimit = (int)(Mathf.Min(Job.cars.Length, Job.npcCars.Length) * 0.9f);
			// Range(0, 3) returns 0, 1 or 2, so NPC mode comes up one time in three.
			npcmode = UnityEngine.Random.Range(0,3) < 1;

			player = GM.Instance.Player;
			// This copy is replaced in Set, and the value taken there is the one restored.
			playerBalance = player.Balance;

			if (player.car != null)
				playerCar = player.car.Name;
			else
				playerCar = "";

			components = new List<string>();

			car = CreateRandomCar();

			// With no car the method stops here, so the header is never created and callers must
			// check Car before calling Set.
			if (car == null)
				return;
			
			// The job car replaces the active car at the garage position; playerCar keeps the name
			// needed to switch back.
			GM.Instance.Player.SetActiveCar(car.Name, false, tr.position, tr.rotation, true);
			GM.Instance.Event(GameEventType.CAR, "Changed");

			GameObject jobheader = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/UI/JobHeader"));
			jobheader.name = "JobHeader";
			this.header = jobheader.GetComponent<JobHeader>();

			GM.Instance.Event(GameEventType.UI, "job_start", "");

			customer = "";
			// Every driver whose localized race, drag or offroad car equals the blueprint becomes
			// the owner, so when several match, the last one wins.
			foreach (string drivername in GM.Instance.driverNames)
			{
				if ((string.Format("drivers.{0}.car_race", drivername).i18n() == blueprint)
				 || (string.Format("drivers.{0}.car_drag", drivername).i18n() == blueprint)
				 || (string.Format("drivers.{0}.car_offroad", drivername).i18n() == blueprint))
				{
					car.Owner = drivername;
					customer = GM.Instance.GetOwner(car).Name;
				}
			}

			// No driver owns this blueprint, so a random fallback name is used.
			if (string.IsNullOrEmpty(customer))
				customer = names[UnityEngine.Random.Range(0, names.Length)];
			
			requiredAds = new List<string>();
		}

		/// <summary>
		/// Draws a blueprint outside lastCars, or keeps the current blueprint when testcar is
		/// given, records it and randomizes wear by preset: PERFECT in NPC mode, GOOD otherwise.
		/// </summary>
		public CarLogic CreateRandomCar(CarLogic testcar = null)
		{
			CarLogic car = null;
			PresetCar preset;

			if (npcmode)
			{
				if (testcar == null)
				{
					int index = UnityEngine.Random.Range(0, npcCars.Length);
					blueprint = npcCars[index];

					// Redraws until the blueprint is outside the recent window.
					while (Job.lastCars.Contains(blueprint))
					{
						index = UnityEngine.Random.Range(0, npcCars.Length);
						blueprint = npcCars[index];
					}
				}

				preset = PresetCar.PERFECT;				
			}
			else
			{
				if (testcar == null)
				{
					// One index spans both arrays: values below cars.Length pick from cars and the
					// rest are offset into npcCars, e.g. with 54 cars index 56 maps to npcCars[2].
					int index = UnityEngine.Random.Range(0, (cars.Length + npcCars.Length));
					blueprint = (index < cars.Length) ? cars[index] : npcCars[index - cars.Length];

					while (Job.lastCars.Contains(blueprint))
					{
						index = UnityEngine.Random.Range(0, (cars.Length + npcCars.Length));
						blueprint = (index < cars.Length) ? cars[index] : npcCars[index - cars.Length];
					}
				}

				preset = PresetCar.GOOD;
			}

			// A new car's id is the blueprint followed by GeneratedCarID; a testcar is reused as
			// it is.
			car = testcar != null ? testcar : GM.Instance.GetCar(blueprint + GM.Instance.GeneratedCarID.ToString(), blueprint);
			// Every call records its blueprint, test cars included, and the oldest entry is
			// dropped once the queue grows past lastCarsLimit.
			Job.lastCars.Enqueue(blueprint);

			if (Job.lastCars.Count > lastCarsLimit)
				Job.lastCars.Dequeue();

			float min = 1f;
			float max = 1f;
			float chancedmg = 0f;
			float chanceExtremedmg = 0f;
			float chancebroken = 0f;
			bool canbebroken = true;

			// min and max bound the randomized condition, and the three chances drive ordinary,
			// extreme and broken damage.
			switch (preset)
			{
				case PresetCar.WRECK:
					min = .2f;
					max = .6f;
					canbebroken = false;
					chancedmg = 1f;
					chanceExtremedmg = 1f;
					chancebroken = 1f;					
					break;

				case PresetCar.BAD:
					min = .6f;
					max = .85f;
					canbebroken = true;
					chancedmg = .8f;
					chanceExtremedmg = .7f;
					chancebroken = .5f;					
					break;

				case PresetCar.GOOD:
					min = .8f;
					max = 1f;
					canbebroken = true;
					chancedmg = .5f;
					chanceExtremedmg = .2f;
					chancebroken = .1f;					
					break;

				case PresetCar.PERFECT:
					min = .95f;
					max = 1f;
					canbebroken = true;
					chancedmg = .3f;
					chanceExtremedmg = .05f;
					chancebroken = 0;					
					break;
			}
			car.Randomize(min, max, canbebroken, chancedmg, chanceExtremedmg, chancebroken);

			return car;
		}

		/// <summary>
		/// Loads job jobid onto the current car. It returns false when the text key is missing, the
		/// car is null or no listed component exists. It needs the header made by a successful
		/// constructor, and on success the player's balance becomes the budget until Done or
		/// Cancel.
		/// </summary>
		public bool Set(string jobid)
		{
			components.Clear();

			this.id = $"job.{jobid}";

			if ((jobid.Length == 0) || !I18n.Instance.ContainsKey(this.id + ".text"))
				return false;
				
			this.text = (this.id + ".text").i18n().Trim();
			this.hint = (this.id + ".hint").i18n().Trim();
			this.hint = this.hint.escape();

			// A missing or unparsable fee or bonus leaves 0, because TryParse writes the default
			// on failure.
			double.TryParse((this.id + ".workfee").i18n().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out this.workfee);
			double.TryParse((this.id + ".bonus").i18n().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out this.bonus);

			if (header.customer != null)
				header.customer.text = this.customer;

			if (header.problem != null)
				header.problem.text = this.text;

			if (header.car != null)
				header.car.text = ("vcomp.brand." + car.carBrand).i18n();

			if (this.car != null)
			{				
                this.requiredAds.Clear();

				string[] list = null;

				// Both keys hold comma-separated component names. .fix entries get damage just
				// past the repair limit; .replace entries get near-maximum damage plus a required
				// ad.
				if (I18n.Instance.ContainsKey(this.id + ".fix"))
				{
					list = (this.id + ".fix").i18n().Trim().Split(',');
					this.AddComponents(list, false);
				}

				if (I18n.Instance.ContainsKey(this.id + ".replace"))
				{
					list = (this.id + ".replace").i18n().Trim().Split(',');
					this.AddComponents(list, true);
				}

				if (this.components.Count == 0)
					return false;									

				// The budget must be computed after the damage is applied, because it reads each
				// component's Modifier.
				this.budget = this.GetRequiredBudget();
				// The balance saved here is what Done and Cancel restore.
				playerBalance = this.player.Balance;                
				this.player.SetBalance(this.budget);
				GM.Instance.Event(GameEventType.CAR, "Changed");					

                return true;
			}

			return false;
		}

        private void AddRequiredAds()
        {
            if (I18n.Instance.ContainsKey(this.id + ".ad"))
            {
                string content = (this.id + ".ad").i18n().Trim();
                if (content.Length > 0)
                {
                    string[] adslist = content.Split(',');

                    if ((adslist != null) && (adslist.Length > 0))
                    {
                        foreach (string str in adslist)
                            this.requiredAds.Add(str.Trim());
                    }
                }
            }
        }

		/// <summary>
		/// Damages each listed component by kind. Water and oil are topped up, oil also taking
		/// maxDamage as modifier. Ignition gets timing 0.6, fuel is left 2.5 below the reservoir,
		/// and all others get a modifier clamped to 0..1. Names that resolve to no component are
		/// skipped and not recorded.
		/// </summary>
		private void AddComponents(string[] list, bool brokenFlag)
		{			
			foreach (string fullname in list)
			{
				VComp comp = this.GetVComp(fullname);

				if (comp == null)
					continue;

				if (comp.Id == VComponent.Water)
				{
					Water water = (Water)comp;
					if (water != null)
						water.Amount = 1f;
				}
				else if (comp.Id == VComponent.Oil)
				{
					Oil oil = (Oil)comp;
					if (oil != null)
					{
						oil.Amount = 1f;
						oil.Modifier = oil.maxDamage;
					}
				}
				else if (comp.Id == VComponent.Ignition)
				{
					Ignition ignition = (Ignition)comp;
					if (ignition != null)
					{
						ignition.Timing = .6f;
						// Unlike the default branch, this modifier is not clamped.
						ignition.Modifier = brokenFlag ? (comp.maxDamage - 0.1f) : (comp.maxRepairDamage + 0.01f);
					}
				}
				else if (comp.Id == VComponent.Fuel)
				{
					Fuel fuel = (Fuel)comp;
					if (fuel != null)
						fuel.Amount = fuel.Reservoir - 2.5f;
				}
				else
				{
					// E.g. with maxRepairDamage 0.5 a fixed part gets 0.51, which
					// GetRequiredBudget then prices by RepairCost because it exceeds
					// maxRepairDamage.
					float val = brokenFlag ? (comp.maxDamage - 0.1f) : (comp.maxRepairDamage + 0.01f);
					
					val = Mathf.Clamp01(val);
					
					comp.Modifier = val;
				}

				this.components.Add(fullname.Trim());

				// Broken parts other than oil need a replacement ad, and each ad id is kept once.
				if (brokenFlag && (comp.Id != VComponent.Oil))
				{                    
                    Ad ad = GM.Instance.Newspaper.Get(comp, 1f);
                    if ((ad != null) && (!this.requiredAds.Contains(ad.id))) this.requiredAds.Add(ad.id);                    
				}
			}
		}

		/// <summary>
		/// A "Parent.Name" entry is looked up under that parent; any other form, including names
		/// with more dots, is looked up under Root.
		/// </summary>
		private VComp GetVComp(string fullname)
		{
			if (this.car == null)
				return null;

			VComp comp = null;

			string[] pair = fullname.Split('.');

			if (pair.Length == 2)
				comp = this.car.Get(pair[1].Trim(), pair[0].Trim());
			else
				comp = this.car.Get(fullname.Trim(), "Root");

			return comp;
		}

		/// <summary>
		/// Finished means all four wheel mounts hold both a rim and a tire, and every job component
		/// is good with no missing subparts. Each good component missing subparts opens a dialog
		/// naming it, so one check can show several dialogs.
		/// </summary>
		public bool IsFinished()
		{
			Driver player = GM.Instance.Player;

			bool tiresok = true;

			foreach (string mt in new string[] { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" })
			{
				Rim oldRim = (Rim)car.Get("Rim", mt);
				Tire oldTire = (Tire)car.Get("Tire", mt);

				if ((oldRim == null) || (oldTire == null))
				{
					tiresok = false;
				}
			}

			int ok = 0;

			foreach (string fullname in components)
			{
				VComp comp = GetVComp(fullname);

				if (comp != null)
				{
					if (comp.IsGood())
					{
						if (!comp.IsMissingAnyPart(true))
							ok++;
						else
							GM.Instance.DialogWithParam<string>("Charlie", "job_missed_subparts", string.Format("vcomp.name.{0}", comp.name).i18n());
					}
				}
			}

			// Components that no longer resolve are not counted, so the job stays unfinished.
			return (ok == components.Count) && tiresok;
		}

		/// <summary>
		/// Restores the player's own car and saved balance; on success it pays whatever remained of
		/// the job budget, plus any bonus.
		/// </summary>
		public void Done(bool success)
		{
			// What is left of the budget, e.g. a budget of 1500 with 1200 spent leaves 300 as the
			// reward.
			double rewardedBalance = player.Balance;

			player.DeleteCar("");
			player.SetActiveCar(playerCar, false, car.transform.position, car.transform.rotation, true);
			player.SetBalance(playerBalance);
			GM.Instance.Event(GameEventType.CAR, "Changed");
			this.RemoveHeader();

			if (success)
			{
				player.Balance += rewardedBalance;
				Profile.Instance.jobIncome += rewardedBalance;
				
				if (bonus > 0)
				{
					GM.Instance.DialogWithParam<double>("Charlie", "job_bonus_paid", bonus);
					player.Balance += bonus;
					Profile.Instance.jobIncome += bonus;
				}
				
				AchievementManager.Instance.UpdateAchievements();
			}
		}

		/// <summary>
		/// Removes the job car from the player and from GM, then restores the previous car and
		/// balance without payment.
		/// </summary>
		public void Cancel()
		{
			Driver player = GM.Instance.Player;

			player.RemoveCar(car.Name);
			GM.Instance.RemoveCar(car.Name);
			player.SetActiveCar(playerCar, false, car.transform.position, car.transform.rotation, true);
			GM.Instance.Event(GameEventType.CAR, "Changed");
			player.SetBalance(playerBalance);
			this.RemoveHeader();
		}

		/// <summary>
		/// The null check makes a second call after Done or Cancel do nothing.
		/// </summary>
		private void RemoveHeader()
		{
			if (this.header != null)
			{
				GM.Instance.Event(GameEventType.UI, "job_finish", "");
				FocusManager.Instance.RemoveHints();
				GameObject.DestroyImmediate(this.header.gameObject);
				this.header = null;
			}
		}

		/// <summary>
		/// Matches by the ending of the stored names, so a Brake job also covers Rim parts and a
		/// Generator job covers DriveBelt parts.
		/// </summary>
		public bool Contains(VComp comp)
		{
			foreach (string fullname in this.components)
			{
				if (fullname.EndsWith(VComponent.Brake.ToString()) && (comp.Id == VComponent.Rim))
					return true;

				if (fullname.EndsWith(VComponent.Generator.ToString()) && (comp.Id == VComponent.DriveBelt))
					return true;

				if (fullname.EndsWith(comp.Id.ToString()))
					return true;
			}			

			return false;
		}

		/// <summary>
		/// Screens a job id before Set: the text key must exist and the npc flag must equal
		/// npcmode, with "1" meaning NPC only. The car name must not be in excluded_cars, and every
		/// .fix and .replace component must exist, with extra rules for fuel, brands and tires.
		/// </summary>
		public bool IsAvailableForCar(string jobid)
		{
			string propname = $"job.{jobid}.text";

			if ((jobid.Length == 0) || !I18n.Instance.ContainsKey(propname))
				return false;

			propname = $"job.{jobid}.npc";

			bool onlyForNpcCars = false;

			if (I18n.Instance.ContainsKey(propname))
				onlyForNpcCars = (propname.i18n() == "1");
			
			if (this.npcmode != onlyForNpcCars)
				return false;

			propname = $"job.{jobid}.excluded_cars";

			if (I18n.Instance.ContainsKey(propname))
			{
				string[] excludedcars = (propname).i18n().Trim().Split(',');
				char[] charstodelete = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
				// Trailing digits are stripped before the name is compared with the excluded list.
				string tmp = this.car.Name.TrimEnd(charstodelete);

				if (Array.IndexOf(excludedcars, tmp) != -1)
					return false;
			}

			if (this.car != null)
			{
				propname = $"job.{jobid}.fix";

				if (I18n.Instance.ContainsKey(propname))
				{
					foreach (string fullname in (propname).i18n().Trim().Split(','))
					{
						VComp comp = this.GetVComp(fullname);

						if (comp == null)
							return false;

						// Only an entry spelled exactly as the Fuel id is checked here, and the
						// active parking house must hold more than 2.5.
						if (fullname == VComponent.Fuel.ToString())
						{
							Fuel fuel = (Fuel)this.GetVComp(fullname);
							if (fuel != null)
							{
								float fuelLevel = ParkingManager.Instance.GetFuel(ParkingManager.Instance.activeParkingHouse);
								float minRequired = 2.5f;

								if (fuelLevel <= minRequired)
									return false;
							}
							
						}
					}
				}

				propname = $"job.{jobid}.replace";

				if (I18n.Instance.ContainsKey(propname))
				{
					foreach (string fullname in propname.i18n().Trim().Split(','))
					{						
						VComp comp = this.GetVComp(fullname);

						if (comp == null)
							return false;

						// Parts of these two brands rule out replacement jobs.
						if ((comp.Brand == Brand.Euroa1) || (comp.Brand == Brand.Euroa2))
							return false;

						// Tire replacements need all tires to share one name, none of drag type,
						// and a newspaper ad for each tire with at least four items.
						if (comp.Id == VComponent.Tire)
						{
							string brand = "";

							foreach (Tire t in this.car.tires)
							{
								brand = string.IsNullOrEmpty(brand) ? t.name : brand;

								if ((t.name != brand) || (t.Type == Tire.TireType.drag))
									return false;

                                Ad ad = GM.Instance.Newspaper.Get((VComp)t, 1f);

                                if ((ad == null) || (ad != null && ad.items.Length < 4))
                                    return false;
							}
						}
					}                    
				}				
			}

			return true;
		}
        
		/// <summary>
		/// Sums the job's cost. Oil is priced as motor.maxOilAmount times its unit price,
		/// components past maxRepairDamage add RepairCost, and each required ad adds its price plus
		/// a surcharge; workfee is then added and the total rounded to tens.
		/// </summary>
		private double GetRequiredBudget()
		{            
			double compSum = 0;
			List<VComp> currentParts = new List<VComp>();

			// working out the price of deeply damaged components
			foreach (string fullname in components)
			{
				VComp comp = GetVComp(fullname);

				if (comp == null)
					continue;

				if (comp.Id == VComponent.Oil)
				{
					Motor motor = (Motor)this.car.Get("Motor", "Root");

					if (motor != null)
					{
						compSum += motor.maxOilAmount * comp.price;
						continue;
					}						
				}

				if (comp.maxRepairDamage < comp.Modifier)
					compSum += comp.RepairCost;
				else
					currentParts.Add(comp);
			}

            foreach (string adid in this.requiredAds)
            {

                if (GM.Instance.Newspaper != null)
                {
                    Ad ad = GM.Instance.Newspaper.Get(adid);

                    if (ad != null)
                    {
                        float delta = 0f;

                        // For an ad with modifier 0.5 and price 100, delta = (200 - 100) * 1.1 =
                        // 110, so 210 is added; a modifier outside (0, 1) adds only the price.
                        if ((ad.modifier < 1f) && (ad.modifier > 0))
                            delta = ((ad.price / ad.modifier) - ad.price) * 1.1f;

                        compSum += ad.price + delta;
                    }
                }
            }
            
			// E.g. 1234 gives 1230, and since Math.Round rounds halves to even, 1225 gives 1220.
			return (Math.Round((compSum + workfee) / 10)) * 10;
		}

		// Talking to Charlie in the garage (ActivateAvatar): he offers a job, takes a finished one back and pays it, or lets it go
		public static void ProcessUIEvent(string eventName, string data)
		{
			Driver player = GM.Instance.Player;

			switch (eventName)
			{
				// "nojob" data forces the no-job line; otherwise the reply depends on whether a
				// job exists and is finished, and a finished job is paid through Done(true).
				case "charlie":
					if (data == "nojob")
						GM.Instance.Dialog("Charlie", "charlie_nojob");
					else if (player.job == null)
						GM.Instance.Dialog("Charlie", "charlie_job_offer");
					else if (player.job.IsFinished())
					{
						player.job.Done(true);
						player.job = null;
						GM.Instance.Dialog("Charlie", "charlie_job_done");
					}
					else
						GM.Instance.Dialog("Charlie", "charlie_job_unfinished");
					break;

				// Builds one candidate car and tries the shuffled job ids; the first id passing
				// both IsAvailableForCar and Set becomes the player's job, and if none fits the
				// car is discarded through Cancel.
				case "job_accept":
					Job job = new Job(GM.Instance.gameController.garageMode.carPosition);
					List<string> jobids = new List<string>(I18n.Instance.Keys("job"));
					GM.Randomize(jobids);

					foreach (string jobid in jobids)
					{
						// The order matters: Set needs the header, which exists only when a car
						// was created.
						if ((job.Car != null) && job.IsAvailableForCar(jobid) && job.Set(jobid))
						{
							player.job = job;
							GM.Instance.Event(GameEventType.UI, "Job", "Charlie," + jobid);
							return;
						}
					}

					if (job.Car != null)
						job.Cancel();
					GM.Instance.Dialog("Charlie", "charlie_job_none");
					break;

				// Expects an active job; cancelling restores the car and balance before the job is
				// cleared.
				case "job_cancel":
					player.job.Cancel();
					player.job = null;
					break;
			}
		}

		/// <summary>
		/// Shared by all Job instances: the sliding window of recently used blueprints.
		/// </summary>
		static Queue<string> lastCars = new Queue<string>();

		/// <summary>
		/// Fallback customer names for blueprints no driver owns.
		/// </summary>
		public static string[] names = new string[]
				{
					"Oliver", "William", "Noah", "Jack", "James", "Lucas", "Thomas", "Alexander", "Ethan", "Liam", "Max", "Jacob",
					"Cooper", "Isaac", "Lachlan", "Harrison", "Joshua", "Samuel", "Benjamin", "Mason", "Henry", "Charlie", "Ryan", "Jayden",
					"Daniel", "Oscar", "Harry", "Hunter", "Leo", "Xavier", "Elijah", "Sebastian", "Archie", "George", "Jackson", "Levi", "Logan",
					"Aiden", "Nicholas", "Flynn", "Olivia", "Charlotte", "Mia", "Ava", "Chloe", "Amelia", "Sophie", "Emily", "Ruby", "Ella",
					"Grace", "Zoe", "Sienna", "Isabella", "Matilda", "Scarlett", "Evie", "Ivy", "Zara", "Isla"
				};

        /// <summary>
        /// Player-car blueprints, drawn only when npcmode is false, through the combined index.
        /// </summary>
        public static string[] cars = new string[]
                {"Buthanbang", "Buthanbang_SE", "Buthanbang_69BlackRestored", "Buthanbang_75WhiteRestored", "Buthanbang_79Restored", "Buthanbang_SERestored", "Buthanbang_pickup_new",
				"Walea", "Walea_75", "Walea_76", "Walea_77V6", "WaleaV6_Sport_new", "Walea_pickup_new",
                "Wanja", "Wanja_SE", "Wanja_84Restored", "Wanja_82", "Wanja_75_new", "Wanja_SE_new","Wanja_SE84_new", "Wanja_pickup_new",
                "Narnoo", "Narnoo_SE", "Narnoo_SE_new", "Narnoo_88_new", "Narnoo_Road_new", "Narnoo_BigBlock",
				"Magura", "Magura_new", "Magura_new2", "Magura_new3",
                "Jingu", "Jingu_57Restored", "Jingu_DeLuxeRestored", "Jingu_57WhiteRestored",
				"Panania", "Panania_S", "Panania_new","Panania_new2", "Panania_Base_new", "Panania_S_new","Panania_S_new2",
                "Camira", "Camira_SE", "Camira_new", "Camira_new2", "Camira_SE_new", "Camira_SE_new2",
				"Kanji", "Kanji_SE", "Kanji_new","Kanji_new2", "Kanji_SE_new","Kanji_SE_new2"
                };

        /// <summary>
        /// NPC-car blueprints: the only pool in npcmode, and also reachable through the combined
        /// draw otherwise.
        /// </summary>
        public static string[] npcCars = new string[]
                {
					"Panania_yuki_r", "Magura_isabella_r", "Buthanbang_pickup_riley_d", "Camira_jerry_d", "Kanji_paige_r",
					"MaguraDrag_Henry", "Buthanbang_SE_Offroad", "Narnoo_Extreme", "WanjaNpc5_pickup_SE84_d","Camira_jerry_r","Buthanbang_pickup_layla_d"
			 };
    }
}
