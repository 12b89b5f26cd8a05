/*
 * Defines the interface DLCManager uses to list installed packages and start purchases, with a
 * Steam implementation of it. For each of the three package names the Steam version checks for an
 * installed DLC. It then loads an asset bundle named after the package from the folder that holds
 * the game's data folder, and parses the bundle's contents.json into a DLC record.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace JALVIVIK.DirtyRace {

	public abstract class DLCProvider {
		public abstract List<DLC> GetAvailableDLCs();
		public abstract void Purchase(string item);
	}

	internal class DLCProvider_Steam : DLCProvider {
		public DLCProvider_Steam() {
			if (!SteamManager.Initialized) {
			}
		}


		public override List<DLC> GetAvailableDLCs() {
			string[] packages = new string[] {
				DLCManager.packageTurbo,
				DLCManager.packageConvertible,
				DLCManager.packageVision
			};

			List<DLC> dlcs = new List<DLC>();
			foreach (string package in packages) {
				if (!SteamApps.BIsDlcInstalled(AppIdFromItemName(package))) {
					continue;
				}
				// Finds the install folder by cutting the data folder's name out of
				// Application.dataPath. macOS uses a different folder name.
				string path = Application.dataPath;
				if (Application.platform == RuntimePlatform.OSXPlayer) {
					path = path.Replace("Revhead.app/Contents", "");
				} else {
					path = path.Replace("Revhead_Data", "");
				}
				path = Path.Combine(path, package);

				AssetBundle assetBundle = AssetBundle.LoadFromFile(path);
				if (assetBundle == null) {
					continue;
				}

				DLC dlc = default(DLC);
				dlc.assetBundle = assetBundle;

				// setup contents
				TextAsset contentsAsset = assetBundle.LoadAsset<TextAsset>("contents.json");
				dlc.contents = JsonUtility.FromJson<DLCContents>(contentsAsset.text);

				// check for compatibility
				dlc.compatible = false;
				int requiredVersion = 0;
				string[] versions = dlc.contents.required_version.Split('.');
				// A package is compatible only if required_version has three dot-separated parts
				// and the last one, read as an integer, is at most GM.CurrentRevision. For
				// example, "1.0.42" passes when the revision is 42 or more, while "1.42" never
				// passes.
				if (versions.Length == 3 && int.TryParse(versions[2], out requiredVersion) && requiredVersion <= GM.CurrentRevision) {
					dlc.compatible = true;
				}

				// add dlc to the list
				dlcs.Add(dlc);
			}

			return dlcs;
		}
		
		public override void Purchase(string item) {
			AppId_t appId = AppIdFromItemName(item);
			if (appId == AppId_t.Invalid) {
				return;
			}

			SteamFriends.ActivateGameOverlayToStore(appId, EOverlayToStoreFlag.k_EOverlayToStoreFlag_AddToCart);
		}

		/// <summary>
		/// Maps the three package constants to fixed Steam app ids, and any other name to
		/// AppId_t.Invalid, which Purchase then ignores.
		/// </summary>
		AppId_t AppIdFromItemName(string item) {
			AppId_t appId = AppId_t.Invalid;
			switch (item) {
			case DLCManager.packageTurbo:
				return new AppId_t(111111u);
			case DLCManager.packageConvertible:
				return new AppId_t(222222u);
			case DLCManager.packageVision:
				return new AppId_t(333333u);
			}

			return AppId_t.Invalid;
		}

	}
}
