using System;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	// A DLC package installed beside the game: its asset bundle and its contents.json.
	public struct DLC {
		public AssetBundle assetBundle;
		public DLCContents contents;
		/// <summary>
		/// Gates every DLCManager content lookup. IsPurchased and GetVersion ignore it.
		/// </summary>
		public bool compatible;
	}

	[Serializable]
	public class DLCContents {
		public string name;
		public string version;
		public string required_version;
		public string root;
		public string[] newspaper;
		public string[] localization;
		public string[] common_resources;
		public string[] drivers;
		public string[] blueprints;
		public string[] car_components;
	}
}
