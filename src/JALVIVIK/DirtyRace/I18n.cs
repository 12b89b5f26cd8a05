/*
 * Localized string table: a singleton built for the Australian language loads ini-style text files
 * into one dictionary, keyed by the resource name followed by the ids found in each file. Loading
 * reads the common files first, then the per-language files, then DLC files, and a later file
 * overwrites any key that an earlier one set. Lookups return the id itself when no text exists.
 * The Keys overloads read the three-part "resource.group.name" keys back out as lists of groups or
 * names. Static helpers format money and numbers in the Australian culture.
 */
using System.Collections.Generic;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
    public class I18n
    {
        #region singleton implementation

        /// <summary>
        /// The instance is built with Language.AUS, not with the constructor's default.
        /// </summary>
        private static readonly I18n instance = new I18n(Language.AUS);
        public static I18n Instance
        {
            get { return instance; }
        }

        private Dictionary<string, string> dict;

        public string[] allKeys
        {
            get
            {
                List<string> keys = new List<string>();
                foreach (var kvp in dict)
                {
                    keys.Add(kvp.Key);
                }
                return keys.ToArray();
            }
        }

        /// <summary>
        /// Per-language files, read from Localization/&lt;language&gt;/&lt;name&gt;. AddResource
        /// and RemoveResource edit this list, so their changes also apply to every later reload.
        /// </summary>
        private List<string> resources = new List<string>(new string[] {
            "common", "garage", "message", "dialog", "job", "drivers", "vcomp", "race", "options", "notepad", "events", "mission", "hints", "achievements"
        });

        /// <summary>
        /// Files shared by all languages, read from Localization/Common/data_&lt;name&gt;.
        /// </summary>
        private List<string> common_resources = new List<string>(new string[] {
            "common", "dialog", "job", "sfx", "music", "drivers", "events", "products", "car", "mission", "race", "streetrace"
        });

        private Language currentLang = Language.NONE;
        #endregion

        /// <summary>
        /// Paths of DLC files already handled since the last Load, so repeated LoadDLCs calls parse
        /// only new ones.
        /// </summary>
        private HashSet<string> loadedDLCConfigs = new HashSet<string> ();

        private I18n(Language lang = Language.ENG)
        {
            dict = new Dictionary<string, string>();
            SetLang(lang);
        }

        public void SetLang(Language lang)
        {
            // currentLang starts as NONE, so the first call always loads; setting the same
            // language again does nothing.
            if (currentLang != lang)
            {
                currentLang = lang;
                Load();
            }
        }

        private void Load()
        {
            // Clearing both here means a language switch drops all text and reparses the DLC files
            // as well.
            dict.Clear();
            loadedDLCConfigs.Clear ();

            string path = currentLang.ToString();

            // first load common resources
            foreach (string one in common_resources)
            {
                string filename = string.Format("Localization/Common/data_{0}", one);
                IniParser.Parse(ref dict, filename, one);
            }

            // then load only required resources
            foreach (string one in resources)
            {
                string filename = string.Format("Localization/{0}/{1}", path, one);
                IniParser.Parse(ref dict, filename, one);
            }

            LoadDLCs ();
        }

        public void LoadDLCs()
        {
            string path = currentLang.ToString();

            // first load common DLC resources
            foreach (string one in DLCManager.Instance.GetCommonResources())
            {
                string filename = string.Format("Localization/Common/data_{0}", one);

                // The path is marked before parsing, so a file that fails to load is not tried
                // again until the next Load.
                if (!loadedDLCConfigs.Contains (filename))
                {
                    loadedDLCConfigs.Add (filename);
                    IniParser.Parse(ref dict, filename, one, forceDLC: true);
                }
            }

            // localizations are not common resource while they can start with data_*
            // then load only required resources
            var localizations = DLCManager.Instance.GetLocalizations ();
            foreach (string one in localizations)
            {
                string filename;

                // A DLC localization named "data_x" is a shared file: it is read from the Common
                // folder, and its keys get the prefix "x", the name after those five characters.
                if (one.StartsWith ("data_"))
                {
                    filename = string.Format("Localization/Common/{0}", one);
                    string name = one.Substring (5);

                    if (!loadedDLCConfigs.Contains (filename))
                    {
                        loadedDLCConfigs.Add (filename);
                        IniParser.Parse(ref dict, filename, name, forceDLC: true);
                    }
                }
                else
                {
                    filename = string.Format("Localization/{0}/{1}", path, one);

                    if (!loadedDLCConfigs.Contains (filename))
                    {
                        loadedDLCConfigs.Add (filename);
                        IniParser.Parse(ref dict, filename, one, forceDLC: true);
                    }
                }
            }
        }

        public string Get(string id)
        {
            // A missing id is returned unchanged, so untranslated text shows its key instead of
            // failing.
            if (dict.ContainsKey(id))
                return dict[id];
            else
                return id;
        }

        public void Set(string id, string text)
        {
            // Either overwrites or adds the entry; removing first gives the same result as
            // assigning directly.
            if (dict.ContainsKey(id))
                dict.Remove(id);
            dict[id] = text;
        }

        public bool ContainsKey(string id)
        {
            return dict.ContainsKey(id);
        }

        /// <summary>
		/// Gets list of loaded values.
		/// </summary>
		/// <param name="configfile">If it's empty - returns all strings from all configs, otherwise only from chosen config.</param>
		/// <returns>List of strings with loaded data</returns>
		public string[] Keys(string configfile = "")
        {
            List<string> keys = new List<string>();
            foreach (var kvp in dict)
            {
                // Only keys with exactly three dot-separated parts count: "race.tracks.a" yields
                // the group "tracks", while two-part keys from files without groups are skipped.
                string[] e = kvp.Key.Split('.');
                if (e.Length == 3 && (configfile.Length == 0 || e[0] == configfile))
                {
                    // Each group name is added only once.
                    if (keys.Count <= 0 || !keys.Contains(e[1]))
                        keys.Add(e[1]);
                }
            }
            return keys.ToArray();
        }

        /// <summary>
		/// Gets precise group with loaded data.
		/// </summary>
		/// <returns>The keys.</returns>
		/// <param name="configfile">Configfile name.</param>
		/// <param name="groupname">Groupname.</param>
		public string[] Keys(string configfile, string groupname)
        {
            List<string> keys = new List<string>();
            foreach (var kvp in dict)
            {
                string[] e = kvp.Key.Split('.');
                if (e.Length == 3 && e[0] == configfile && e[1] == groupname)
                {
                    if (keys.Count <= 0 || !keys.Contains(e[2]))
                        keys.Add(e[2]);
                }
            }
            return keys.ToArray();
        }

        /// <summary>
		/// Load i18n data from additional config resource.
		/// </summary>
		/// <returns><c>true</c>, if resource was added, <c>false</c> otherwise.</returns>
		/// <param name="filename">Filename of resource config file.</param>
		public bool AddResource(string filename)
        {
            // Rejects null, empty and already listed names. Otherwise the name is listed even when
            // parsing fails, and the return value is the parse result.
            if (filename == null || filename.Length == 0 || resources.Contains(filename))
                return false;

            resources.Add(filename);

            string path = string.Format("Localization/{0}/{1}", currentLang.ToString(), filename);
            return IniParser.Parse(ref dict, path, filename);
        }

        public bool RemoveResource(string filename)
        {
            if (filename == null || filename.Length == 0 || !resources.Contains(filename))
                return false;

            // Only removes the file from the list; its strings stay in the table until the next
            // Load.
            resources.Remove(filename);

            return true;
        }

        public bool HasResource(string filename)
        {
            if (filename == null || filename.Length == 0 || !resources.Contains(filename))
                return false;

            return true;
        }

        public static string Currency(float value, bool withDecimals = true)
        {
            // Example: 1234.56 gives "$1,234.56" with decimals and "$1,235" without.
            if (withDecimals)
                return value.ToString("C2", CultureInfo.CreateSpecificCulture("en-AU"));
            return value.ToString("C0", CultureInfo.CreateSpecificCulture("en-AU"));
        }

        public static string Currency(double value, bool withDecimals = true)
        {
            if (withDecimals)
                return value.ToString("C2", CultureInfo.CreateSpecificCulture("en-AU"));
            return value.ToString("C0", CultureInfo.CreateSpecificCulture("en-AU"));
        }

        public static string Number(float value, bool withDecimals = true)
        {
            // Example: 1234.5 gives "1,234.50" with decimals.
            if (withDecimals)
                return value.ToString("N2", CultureInfo.CreateSpecificCulture("en-AU"));
            return value.ToString("N0", CultureInfo.CreateSpecificCulture("en-AU"));
        }
        
    }
}
