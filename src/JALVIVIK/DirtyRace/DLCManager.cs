/*
 * Tracks installed downloadable content packages and serves their data and assets to the game
 * through one shared instance. The constructor hooks LoadTextAsset and LoadPrefab into the vehicle
 * factory. It then fills the package list from a Steam-backed provider, and RegisterDLC can extend
 * that list later. Most queries walk the list in order and gather entries only from packages
 * flagged compatible, while the ownership checks match any listed package by name. StartDownload
 * and RegisterDLC share a set of pending names and raise a store UI refresh event after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	public sealed class DLCManager {
		public const string packageTurbo = "turbo";
		public const string packageConvertible = "convertible";
		public const string packageVision = "vision";

		/// <summary>
		/// Brand-prefixed component paths offered in the store for the turbo package. GetShopItems
		/// returns this same array object rather than a copy.
		/// </summary>
		public static string[] shopItemsTurbo = new string[] {
			// turbo chargers
			"Buthanbang/Boost_Gauge",
			"Narnoo/Boost_Gauge",
			"Jingu/Boost_Gauge",
			"Magura/Boost_Gauge",
			"Euroa1/Boost_Gauge_Racing",

			// Intercoolers
			"Narnoo/Intercooler",
			"Jingu/Intercooler",
			"Magura/Intercooler",
			"Euroa1/Intercooler_Sport",
			"Euroa1/Intercooler_Racing",
			"Euroa2/Intercooler_Racing",
			"Panania/Intercooler",
			"Kanji/Intercooler",
			"Camira/Intercooler",

			// Turbo
			"Walea/ExhaustManifold_Turbo_V6",
			"Buthanbang/ExhaustManifold_Turbo_V8",
			"Narnoo/ExhaustManifold_Turbo_V8",
			"Wanja/ExhaustManifold_Turbo_V8",
			"Jingu/ExhaustManifold_Turbo_V8",
			"Magura/ExhaustManifold_Turbo_V8",
			"Euroa1/ExhaustManifold_Turbo_V6",
			"Euroa1/ExhaustManifold_Turbo_V8",
			"Euroa2/ExhaustManifold_Turbo_L4_Racing",
			"Euroa2/ExhaustManifold_Turbo_L6_Racing",
			"Euroa2/ExhaustManifold_Turbo_V6_Racing",
			"Euroa2/ExhaustManifold_Turbo_V8_Racing",
			"Panania/ExhaustManifold_Turbo_V6",
			"Camira/ExhaustManifold_Turbo_V6",

			"Buthanbang/Turbo_SE",
			"Narnoo/Turbo_SE",
			"Jingu/Turbo",
			"Magura/Turbo",
			"Euroa1/Turbo",
			"Euroa2/Turbo",
			"Camira/Turbo_SE",

			// HeadLights
			"Walea/Intake_HeadLightL",
			"Walea/Intake_HeadLightR",
			"Buthanbang/Intake_HeadLightL",
			"Buthanbang/Intake_HeadLightR",
			"Narnoo/Intake_HeadLightL",
			"Narnoo/Intake_HeadLightR",
			"Wanja/Intake_HeadLightL",
			"Wanja/Intake_HeadLightR",
			"Jingu/Intake_HeadLightL",
			"Jingu/Intake_HeadLightR",
			"Magura/Intake_HeadLightL",
			"Magura/Intake_HeadLightR",
			"Panania/Intake_HeadLightL",
			"Panania/Intake_HeadLightR",
			"Camira/Intake_HeadLightL",
			"Camira/Intake_HeadLightR",
			"Kanji/Intake_HeadLightL",
			"Kanji/Intake_HeadLightR",

			// Superchargers
			"Euroa1/Supercharger_SE_low",
			"Euroa1/Supercharger_SE_normal",
			"Euroa2/Supercharger_SE_tower",

			// Engines
			"Euroa1/Engine_SLE4",

			// Carburetor
			"Euroa1/CarburetorLE4",

			// Air intakes
			"Euroa1/HoodIntake_medium",
			"Euroa2/HoodIntake_large",
			"Euroa1/RoofIntake_medium",
			"Euroa2/RoofIntake_large",
			"Euroa1/Boost_Gauge_Racing_black",
			"Euroa1/Boost_Gauge_Racing_yellow",

			// Rims and tires
			"Burnu/DragTire295x55R15",
			"Burnu/DragTire345x55R15",
			"Burnu/DragTire405x47R15",
			"Burnu/RimKeystone255R15",
			"Burnu/RimKeystone275R15",
			"Burnu/RimKeystone295R15",
			"Burnu/RimKeystone345R15",
			"Burnu/RimTorqueThrust255R15",
			"Burnu/RimTorqueThrust275R15",
			"Burnu/RimTorqueThrust295R15",
			"Burnu/RimTorqueThrust345R15",
			"Burnu/RimSlotsMag405R15",
			"Burnu/RimKeystone405R15",
			"Burnu/RimTorqueThrust405R15",

			//twinturbo
			"Euroa1/ExhaustManifold_TwinTurbo_L4",
			"Euroa1/ExhaustManifold_TwinTurbo_L6",
			"Euroa2/ExhaustManifold_TwinTurbo_L4_Racing",
			"Euroa2/ExhaustManifold_TwinTurbo_L6_Racing",
			"Euroa1/StagePipe_inline",
			"Euroa2/StagePipe_inline_racing",
		};

		/// <summary>
		/// Same path format, for the vision package. The convertible package has no list here, so
		/// GetShopItems gives it an empty array.
		/// </summary>
		public static string[] shopItemsVision = new string[] {
			// Buthanbang
			"Buthanbang/HeadLight_HD_L",
			"Buthanbang/HeadLight_HD_R",
			"Buthanbang/HeadLight_custom_L",
			"Buthanbang/HeadLight_custom_R",
			"Buthanbang/RaceLightFront",
			"Buthanbang/RaceLightFront_HD",
			"Buthanbang/RaceLightHood",
			"Buthanbang/RaceLightHood_HD",

			// Camira
			"Camira/HeadLight_HD_L",
			"Camira/HeadLight_HD_R",
			"Camira/RaceLightFront",
			"Camira/RaceLightFront_HD",
			"Camira/RaceLightHood",
			"Camira/RaceLightHood_HD",

			// Kanji
			"Kanji/HeadLight_HD_L",
			"Kanji/HeadLight_HD_R",
			"Kanji/HeadLight_yellow_L",
			"Kanji/HeadLight_yellow_R",
			"Kanji/RaceLightFront",
			"Kanji/RaceLightFront_HD",
			"Kanji/RaceLightFront_yellow_HD",
			"Kanji/RaceLightHood",
			"Kanji/RaceLightHood_yellow",
			"Kanji/RaceLightHood_HD",

			// Magura
			"Magura/HeadLight_HD_L",
			"Magura/HeadLight_HD_R",
			"Magura/HeadLight_yellow_L",
			"Magura/HeadLight_yellow_R",
			"Magura/RaceLightFront",
			"Magura/RaceLightFront_yellow",
			"Magura/RaceLightFront_HD",
			"Magura/RaceLightHood",
			"Magura/RaceLightHood_yellow",
			"Magura/RaceLightHood_HD",

			// Walea
			"Walea/HeadLight_HD_L",
			"Walea/HeadLight_HD_R",
			"Walea/HeadLight_custom_L",
			"Walea/HeadLight_custom_R",
			"Walea/HeadLight_yellow_L",
			"Walea/HeadLight_yellow_R",
			"Walea/RaceLightFront",
			"Walea/RaceLightFront_HD",
			"Walea/RaceLightFront_yellow_HD",
			"Walea/RaceLightHood",
			"Walea/RaceLightHood_yellow",
			"Walea/RaceLightHood_HD",

			// Wanja
			"Wanja/HeadLight_HD_L",
			"Wanja/HeadLight_HD_R",
			"Wanja/RaceLightFront",
			"Wanja/RaceLightFront_HD",
			"Wanja/RaceLightHood",
			"Wanja/RaceLightHood_HD",

			// Panania - no head lights
			"Panania/RaceLightFront",
			"Panania/RaceLightFront_HD",
			"Panania/RaceLightHood",
			"Panania/RaceLightHood_HD",

			// Narnoo
			"Narnoo/HeadLight_HD_L",
			"Narnoo/HeadLight_HD_R",
			"Narnoo/RaceLightFront",
			"Narnoo/RaceLightFront_HD",
			"Narnoo/RaceLightRoof",
			"Narnoo/RaceLightRoof_HD",

			// Jingu
			"Jingu/HeadLight_HD_L",
			"Jingu/HeadLight_HD_R",
			"Jingu/HeadLight_yellow_HD_L",
			"Jingu/HeadLight_yellow_HD_R",
			"Jingu/RaceLightFront",
			"Jingu/RaceLightFront_yellow",
			"Jingu/RaceLightFront_HD",
			"Jingu/RaceLightRoof",
			"Jingu/RaceLightRoof_yellow",
			"Jingu/RaceLightRoof_HD",

			// TailLights
			"Buthanbang/TailLight_HD_L",
			"Buthanbang/TailLight_HD_R",
			"Camira/TailLight_HD_L",
			"Camira/TailLight_HD_R",
			"Kanji/TailLight_HD_L",
			"Kanji/TailLight_HD_R",
			"Magura/TailLight_HD_L",
			"Magura/TailLight_HD_R",
			"Wanja/TailLight_HD_L",
			"Wanja/TailLight_HD_R",
			"Walea/TailLight_HD_L",
			"Walea/TailLight_HD_R",
			"Narnoo/TailLight_HD_L",
			"Narnoo/TailLight_HD_R",
			"Jingu/TailLight_HD_L",
			"Jingu/TailLight_HD_R",
		};

		/// <summary>
		/// Returns the single instance created by the static field initializer at the bottom of the
		/// class.
		/// </summary>
		public static DLCManager Instance { get { return instance; } }
		/// <summary>
		/// Packages known to the manager: those the provider reports as installed, plus any added
		/// by RegisterDLC. Their order decides which package wins in the Load* lookups.
		/// </summary>
		private List<DLC> DLCs = new List<DLC>();
		private DLCProvider provider;
		/// <summary>
		/// Names of packages whose download has started but has not yet been registered. Because it
		/// is a set, starting the same name twice keeps one entry.
		/// </summary>
		private HashSet<string> currentDownloads = new HashSet<string>();

		private DLCManager() {
			// Routing the vehicle factory's external loaders here lets it find text assets and
			// prefabs inside package bundles. These hooks are installed even when the provider
			// check below returns early.
			JALVIVIK.Vehicle.VFactory.loadExternalTextAsset = LoadTextAsset;
			JALVIVIK.Vehicle.VFactory.loadExternalPrefab = LoadPrefab;

			provider = new DLCProvider_Steam();

			// load available dlcs
			if (provider == null) {
				return;
			}

			// Replaces the initializer's empty list with the provider's result.
			DLCs = provider.GetAvailableDLCs();
			int count = DLCs.Count;
		}

		/// <summary>
		/// Returns the version of the first package whose name equals the argument exactly
		/// (case-sensitive, unlike IsPurchased), whether compatible or not. Returns null when there
		/// is no provider or no match.
		/// </summary>
		public string GetVersion(string package) {
			if (this.provider == null)
				return null;

			foreach (DLC dlc in this.DLCs) {
				if (dlc.contents.name == package) {
					return dlc.contents.version;
				}
			}

			return null;
		}

		/// <summary>
		/// Concatenates the newspaper entries of every compatible package in list order. Duplicates
		/// across packages are kept.
		/// </summary>
		public string[] GetNewspaperConfigs() {
			List<string> newspaper = new List<string>();
			foreach (DLC dlc in DLCs) {
				if (dlc.compatible) {
					foreach (string entry in dlc.contents.newspaper)
						newspaper.Add(entry);
				}
			}

			return newspaper.ToArray();
		}

		/// <summary>
		/// Marks a package as downloading and asks the store UI to redraw. RegisterDLC clears the
		/// mark when that package arrives.
		/// </summary>
		public void StartDownload(string dlcName) {
			currentDownloads.Add(dlcName);
			GM.Instance.Event(GameEventType.UI, "refresh_store_ui");
		}

		public bool IsDownloading(string dlcName) {
			return currentDownloads.Contains(dlcName);
		}

		/// <summary>
		/// Adding does not check for an existing package of the same name, so a repeat registration
		/// leaves two entries, and the earlier one still wins name lookups.
		/// </summary>
		public void RegisterDLC(DLC newDLC) {
			DLCs.Add(newDLC);

			// Clears the pending download for this name, if any, before the refresh, so the
			// redrawn store no longer sees it as downloading.
			if (currentDownloads.Contains(newDLC.contents.name))
				currentDownloads.Remove(newDLC.contents.name);

			GM.Instance.Event(GameEventType.UI, "refresh_store_ui");
		}

		/// <summary>
		/// Gathers the localization lists of compatible packages, the same way GetNewspaperConfigs
		/// gathers newspaper entries.
		/// </summary>
		public string[] GetLocalizations() {
			List<string> localizations = new List<string>();
			foreach (DLC dlc in DLCs) {
				if (dlc.compatible) {
					foreach (string localization in dlc.contents.localization)
						localizations.Add(localization);
				}
			}
			return localizations.ToArray();
		}

		/// <summary>
		/// Gathers each compatible package's common_resources, in list order.
		/// </summary>
		public string[] GetCommonResources() {
			List<string> resources = new List<string>();
			foreach (DLC dlc in DLCs) {
				if (dlc.compatible) {
					foreach (string resource in dlc.contents.common_resources)
						resources.Add(resource);
				}
			}

			return resources.ToArray();
		}

		/// <summary>
		/// Matches only the turbo and vision constants, exactly. Any other name, including the
		/// convertible constant or a different letter case, gets a new empty array.
		/// </summary>
		public string[] GetShopItems(string package) {
			if (package == packageTurbo) {
				return shopItemsTurbo;
			} else if (package == packageVision) {
				return shopItemsVision;
			}

			return new string[] { };
		}

		/// <summary>
		/// Builds the bundle path as the package root plus the name plus ".txt". For example, root
		/// "r/" and name "cars/a" give "r/cars/a.txt". Returns the first hit across compatible
		/// packages in list order, or null if none has it.
		/// </summary>
		public TextAsset LoadTextAsset(string filename) {
			foreach (DLC dlc in DLCs) {
				if (dlc.compatible) {
					TextAsset textAsset = dlc.assetBundle.LoadAsset<TextAsset>(dlc.contents.root + filename + ".txt");
					if (textAsset != null) {
						return textAsset;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Same first-match search as LoadTextAsset, with a ".prefab" suffix and the GameObject
		/// type.
		/// </summary>
		public GameObject LoadPrefab(string filename) {
			foreach (DLC dlc in DLCs) {
				if (dlc.compatible) {
					GameObject prefab = dlc.assetBundle.LoadAsset<GameObject>(dlc.contents.root + filename + ".prefab");
					if (prefab != null) {
						return prefab;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Same first-match search, with a ".png" suffix, loaded as a Sprite.
		/// </summary>
		public Sprite LoadSprite(string filename) {
			foreach (DLC dlc in DLCs) {
				if (dlc.compatible) {
					Sprite sprite = dlc.assetBundle.LoadAsset<Sprite>(dlc.contents.root + filename + ".png");
					if (sprite != null) {
						return sprite;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Forwards the item name to the provider. With no provider, the request is dropped
		/// silently.
		/// </summary>
		public void Purchase(string item) {
			if (provider == null) {
				return;
			}

			provider.Purchase(item);
		}

		/// <summary>
		/// Lowercases the argument with the invariant culture before comparing, so "Turbo" matches
		/// a package stored as "turbo". Stored names are compared as they are. A null argument
		/// throws here, before the provider check. Returns true for any listed package, compatible
		/// or not.
		/// </summary>
		public bool IsPurchased(string package) {
			package = package.ToLower(CultureInfo.InvariantCulture);

			if (provider == null) {
				return false;
			}

			foreach (DLC dlc in DLCs) {
				if (dlc.contents.name == package) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Uses the same lowercased lookup as IsPurchased, but returns the first match's compatible
		/// flag. Returns false when the package is absent or there is no provider.
		/// </summary>
		public bool IsCompatible(string package) {
			package = package.ToLower(CultureInfo.InvariantCulture);

			if (provider == null) {
				return false;
			}

			foreach (DLC dlc in DLCs) {
				if (dlc.contents.name == package) {
					return dlc.compatible;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns a new list of the driver entries from compatible packages that have at least one
		/// driver, in list order.
		/// </summary>
		public List<string> GetDrivers() {
			List<string> drivers = new List<string>();
			foreach (DLC dlc in DLCs) {
				if (!dlc.compatible || dlc.contents.drivers.Count() == 0) {
					continue;
				}

				drivers.AddRange(dlc.contents.drivers);
			}

			return drivers;
		}

		/// <summary>
		/// When withExtension is true, appends ".txt" to each blueprint name, the same suffix
		/// LoadTextAsset uses.
		/// </summary>
		public string[] GetBlueprints(bool withExtension = false) {
			List<string> blueprints = new List<string>();
			foreach (DLC dlc in DLCs) {
				if (dlc.compatible) {
					foreach (string blueprint in dlc.contents.blueprints) {
						if (withExtension) {
							blueprints.Add(blueprint + ".txt");
						} else {
							blueprints.Add(blueprint);
						}
					}
				}
			}
			return blueprints.ToArray();
		}

		/// <summary>
		/// Keeps only component paths that begin with the brand plus a slash, so brand "Jingu"
		/// keeps "Jingu/Turbo" but not "JinguX/Turbo". When withExtension is true, adds the
		/// ".prefab" suffix that LoadPrefab uses.
		/// </summary>
		public string[] GetVcompsForBrand(string brand, bool withExtension = false) {
			List<string> vcomps = new List<string>();
			foreach (DLC dlc in DLCs) {
				if (dlc.compatible) {
					foreach (string vcomp in dlc.contents.car_components) {
						// filter out items not of the same brand
						if (!vcomp.StartsWith(brand + "/"))
							continue;

						if (withExtension) {
							vcomps.Add(vcomp + ".prefab");
						} else {
							vcomps.Add(vcomp);
						}
					}
				}
			}

			return vcomps.ToArray();
		}

		/// <summary>
		/// This initializer runs the private constructor, including the provider query, before the
		/// class is first used.
		/// </summary>
		private static readonly DLCManager instance = new DLCManager();
	};
}
