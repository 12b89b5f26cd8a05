/*
 * Reads a vehicle blueprint text asset into a list of Assembly records, one per comma-separated
 * line. The asset is looked up under VFactory.blueprintsPath, first among Unity resources and then
 * through VFactory.loadExternalTextAsset. When the text contains a template line, Load first
 * rebuilds the text from a base blueprint plus override lines, and only then parses it line by
 * line.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace JALVIVIK.Vehicle{
	/// <summary>
	/// One parsed blueprint line: Load fills type, mountGroup, mountPoint, prefabName and brand
	/// from the first five comma fields in that order, and customData from any fields after them.
	/// </summary>
	public class Assembly{
		public string type;
		public string brand;
		public string mountGroup;
		public string mountPoint;
		public string prefabName;
		public string customData;

		public Assembly(string type, string mountGroup, string mountPoint, string prefabName, string brand, string customData){
			this.type = type;
			this.mountGroup = mountGroup;
			this.mountPoint = mountPoint;
			this.prefabName = prefabName;
			this.brand = brand;
			this.customData = customData;
		}
	}

	public class Blueprint{
		public List<Assembly> parts;

		public string id = "TypeOfCar";

		public Blueprint(){
			parts = new List<Assembly>();
		}

		/// <summary>
		/// Returns false only when a blueprint or template asset cannot be found; malformed lines
		/// are skipped, not reported. Parts are appended to the existing list, so a second call on
		/// the same instance adds to it.
		/// </summary>
		public bool Load(string model){
			string path = VFactory.blueprintsPath + model;

			TextAsset bp = Resources.Load<TextAsset>(path);
			if (bp == null){
				bp = VFactory.loadExternalTextAsset(path);
				if (bp == null)
					return false;
			}

			string data = bp.text;

			if (data.Contains("template,")){
				string template = "";
				var lines = data.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				// Lines apply in order: a template line replaces the whole working text with the
				// named blueprint, and each later line edits that text, so an override placed
				// before any template line acts on an empty text and is lost.
				foreach (string l in lines){
					if (l.Length == 0 || l.StartsWith(";") || l.StartsWith("//") || l.StartsWith("#") || !l.Contains(","))
						continue;

					if (l.StartsWith("template,")){
						path = VFactory.blueprintsPath + l.Split(new char[] { ',' })[1].Trim();
						bp = Resources.Load<TextAsset>(path);
						if (bp == null){
							bp = VFactory.loadExternalTextAsset(path);
							if (bp == null)
								return false;
						}
						template = bp.text;
					} else{
						string[] split = l.Split(new char[] { ',' });
						// Replaces every template line whose first three fields match this line's,
						// e.g. override 'a,b,c,P2,x' replaces template line 'a,b,c,P1,y' whole.
						string matchString = string.Format("^{0}\\,{1}\\,{2}\\,.*$", split[0], split[1], split[2]);
						template = Regex.Replace(template, matchString, l, RegexOptions.Multiline);
					}
				}
				data = template;
			}

			var sr = new System.IO.StringReader(data);

			string line;
			int lineCount = 0;
			while ((line = sr.ReadLine()) != null){
				lineCount++;
				line = line.Trim();
				string customData = "";
				//ignore empty lines or comments
				if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("//") || line.StartsWith("#"))
					continue;

				string[] comp = line.Split(new char[] { ',' });
				if (comp.Length < 5)
					continue;

				// Fields after the fifth are joined with a newline after each, so
				// 'a,b,c,d,e,k=1,m=2' yields customData 'k=1\nm=2\n', the line-based name=value
				// form VProp.SetCustomData splits.
				if (comp.Length > 5){
					for (int i = 5; i < comp.Length; i++){
						customData = string.Format("{0}{1}\n", customData, comp[i]);
					}
				}
				parts.Add(new Assembly(comp[0].Trim(), comp[1].Trim(), comp[2].Trim(), comp[3].Trim(), comp[4].Trim(), customData));
			}

			return true;
		}
	}
}
