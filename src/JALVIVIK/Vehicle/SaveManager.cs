/*
 * Wraps the PreviewLabs PlayerPrefs store, which the alias makes shadow Unity's own, adding two
 * switches. With disableLoad set, every typed getter returns its default without reading the
 * store. With disableSave set, setters and Save do nothing. Key queries, deletes, Load and Backup
 * pass through regardless of both switches. Save hands Flush a callback that brings up a
 * disk-access indicator through GM.
 */
using JALVIVIK.DirtyRace;
using PreviewLabs;
using UnityEngine;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

namespace JALVIVIK.Vehicle{
	public class SaveManager{
		public bool firstRun{
			get { return PlayerPrefs.firstRun; }
		}

		public bool disableLoad;
		public bool disableSave;

		/// <summary>
		/// Enables encryption and loads global settings as soon as the manager is built, before any
		/// per-file Load.
		/// </summary>
		public SaveManager(){
			PlayerPrefs.EnableEncryption(true);
			PlayerPrefs.LoadGlobalSettings();
		}

		public void Load(string filename){
			PlayerPrefs.Load(filename);
		}

		public virtual void Backup(string extension, int from){
			PlayerPrefs.Backup(extension, from);
		}

		public virtual void SetInt(string key, int value){
			if (!disableSave)
				PlayerPrefs.SetInt(key, value);
		}

		public virtual void SetFloat(string key, float value){
			if (!disableSave)
				PlayerPrefs.SetFloat(key, value);
		}

		public virtual void SetDouble(string key, double value){
			if (!disableSave)
				PlayerPrefs.SetDouble(key, value);
		}

		public virtual void SetString(string key, string value){
			if (!disableSave)
				PlayerPrefs.SetString(key, value);
		}

		/// <summary>
		/// A null value is replaced with an empty array, so the store never receives null.
		/// </summary>
		public virtual void SetByteArray(string key, byte[] value){
			if (!disableSave){
				if (value == null)
					value = new byte[0];
				PlayerPrefs.SetByteArray(key, value);
			}
		}

		/// <summary>
		/// Each getter checks disableLoad first and then returns defValue unchanged.
		/// </summary>
		public virtual int GetInt(string key, int defValue = 0){
			if (disableLoad)
				return defValue;
			return PlayerPrefs.GetInt(key, defValue);
		}

		public virtual float GetFloat(string key, float defValue = 0F){
			if (disableLoad)
				return defValue;
			return PlayerPrefs.GetFloat(key, defValue);
		}

		public virtual double GetDouble(string key, double defValue = 0){
			if (disableLoad)
				return defValue;
			return PlayerPrefs.GetDouble(key, defValue);
		}

		public virtual string GetString(string key, string defValue = ""){
			if (disableLoad)
				return defValue;
			return PlayerPrefs.GetString(key, defValue);
		}

		public virtual byte[] GetByteArray(string key, byte[] defValue = null){
			if (disableLoad)
				return defValue;
			return PlayerPrefs.GetByteArray(key, defValue);
		}

		public virtual bool HasKey(string key){
			return PlayerPrefs.HasKey(key);
		}

		public virtual BinaryTypes GetTypeOfKey(string key){
			return PlayerPrefs.GetTypeOfKey(key);
		}

		/// <summary>
		/// Flush callback: creates the DiskAccess UI only when no root object of that name exists,
		/// then raises the hide_disk_access_indicator event.
		/// </summary>
		void ShowDiskAccessIndicator(){
			if (GameObject.Find("/DiskAccess") == null)
				GM.Instance.CreateUI("DiskAccess", 1000, true);
			GM.Instance.Event(GameEventType.UI, "hide_disk_access_indicator", null, 0.01f);
		}

		public virtual void Save(){
			if (!disableSave)
				PlayerPrefs.Flush(ShowDiskAccessIndicator);
		}

		public virtual bool HasGlobalKey(string key){
			return PlayerPrefs.HasGlobalKey(key);
		}

		public virtual string GetGlobalString(string key, string defValue = ""){
			if (disableLoad)
				return defValue;

			return PlayerPrefs.GetGlobalString(key, defValue);
		}

		public virtual void SetGlobalString(string key, string value){
			if (!disableSave)
				PlayerPrefs.SetGlobalString(key, value);
		}

		public virtual int GetGlobalInt(string key, int defValue = 0){
			if (disableLoad)
				return defValue;
			return PlayerPrefs.GetGlobalInt(key, defValue);
		}

		public virtual void SetGlobalInt(string key, int value){
			if (!disableSave)
				PlayerPrefs.SetGlobalInt(key, value);
		}

		public virtual void DeleteKey(string key){
			PlayerPrefs.DeleteKey(key);
		}

		/// <summary>
		/// Unlike Save, this flushes regardless of disableSave.
		/// </summary>
		public virtual void DeleteAll(){
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Flush(ShowDiskAccessIndicator);
		}

		/// <summary>
		/// Not virtual, unlike most store operations here, so a subclass cannot override it.
		/// </summary>
		public void DeleteAllWithPrefix(string prefix){
			PlayerPrefs.DeleteAllWithPrefix(prefix);
		}
	}
}
