/*
 * Reads an ini-style text asset, from Resources or else from DLCManager, and writes each quoted
 * key=value line into the given dictionary. Each entry's key is built from the prefix, the current
 * [group] and the name. Later lines and later files overwrite earlier entries with the same key.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Simple .ini configfile parser. Supports groups.
    /// </summary>
    public static class IniParser
    {
        /// <summary>
        /// Parse the specified configfile and adds to dictionary.
        /// </summary>
        /// <param name="filename">Filename of config file.</param>
        /// <param name="prefix">Prefix - equals to config file name!</param>
        public static bool Parse(ref Dictionary<string, string> dict, string filename, string prefix, bool forceDLC = false)
        {
            TextAsset textasset = null;

            // forceDLC skips Resources. Either way, DLCManager is the fallback, and false is
            // returned only when neither of them finds the file.
            if (!forceDLC)
            {
                textasset = Resources.Load<TextAsset>(filename);
            }

            if (textasset == null)
            {
                textasset = DLCManager.Instance.LoadTextAsset (filename);
                if (textasset == null) {
                    return false;
                }
            }

            StringReader reader = new StringReader(textasset.text);
            string line;
            int no = -1;
            string group = null;
            while ((line = reader.ReadLine()) != null)
            {
                no += 1;

                line = line.Trim();

                // commentaries
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;

                // group
                if (line.Length > 2 && line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The group applies to every following line until the next header.
                    group = line.Substring(1, line.Length - 2);
                    continue;
                }

                // config string
                string[] configstr = line.Split('=');

                // The line must split into exactly two parts, so a value containing '=' is
                // skipped. Nothing is trimmed around '=', so a line written as a = "x" fails the
                // quote test below and is skipped too.
                if (configstr.Length == 2)
                {
                    // cutting quotes down
                    if (configstr[1].Length > 2 && configstr[1].StartsWith("\"") && configstr[1].EndsWith("\""))
                    {
                        string idstr;
                        if (group != null)
                            idstr = string.Format("{0}.{1}.{2}", prefix, group, configstr[0]);
                        else
                            idstr = string.Format("{0}.{1}", prefix, configstr[0]);

                        string valuestr = configstr[1].Substring(1, configstr[1].Length - 2);

                        // all macros to symbols
                        valuestr = valuestr.Replace("\\n", "\n");
                        // A backslash-t sequence becomes four spaces, not a tab.
                        dict[idstr] = valuestr.Replace("\\t", "    ");
                    }
                }
            }
            return true;
        }
    }
}
