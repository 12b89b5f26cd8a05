// Stand-in for PreviewLabs.PlayerPrefs (the game's save store): typed keys kept in memory and written as readable text files under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

// The type tags of saved values; the game's VProp writes them too, so they stand outside any namespace.
public enum BinaryTypes : byte { Invalid, String, LongString, Int, Float, Double, Bool, ByteArray, Color, Vector3 }

namespace PreviewLabs
{
    // Files: the profile file named by Load (e.g. "profile1.sav"), "GlobalSettings.sav" for settings shared by all profiles,
    // and "AdvancedPlayerPrefs.sav", the legacy single file holding every profile under keys "p<N>.<key>".
    // Each file is one line per key: "<Type> <key>=<value>", with \\, \n, \r and \= escaped; byte arrays in base64.
    public static class PlayerPrefs
    {
        private const string GlobalFileName = "GlobalSettings.sav";
        private const string LegacyFileName = "AdvancedPlayerPrefs.sav";
        private const string Header = "# PreviewLabs.PlayerPrefs";

        private static Dictionary<string, object> values = new Dictionary<string, object>();
        private static Dictionary<string, object> globals = new Dictionary<string, object>();
        private static string currentFile;
        private static bool dirty;
        private static bool globalsDirty;

        // True when no global settings were found: the game has not run before.
        public static bool firstRun { get; private set; } = true;
        // Set by the game when a legacy save too old to upgrade was put aside.
        public static bool unsupported_save;
        // Remembered only: the stand-in keeps its files readable.
        private static bool encryption;

        public static void EnableEncryption(bool enabled) => encryption = enabled;

        // Makes the named file (under persistentDataPath) the current store; unsaved changes of the previous one are dropped.
        public static void Load(string fileName)
        {
            currentFile = fileName;
            values = Read(PathOf(fileName)) ?? new Dictionary<string, object>();
            dirty = false;
        }

        public static void LoadGlobalSettings()
        {
            Dictionary<string, object> read = Read(PathOf(GlobalFileName));
            firstRun = read == null;
            globals = read ?? new Dictionary<string, object>();
            globalsDirty = false;
        }

        // Writes what changed to disk; onDiskAccess is called when a file was written.
        public static void Flush(Action onDiskAccess = null)
        {
            bool wrote = false;
            if (dirty && currentFile != null)
            {
                Write(PathOf(currentFile), values);
                dirty = false;
                wrote = true;
            }
            if (globalsDirty)
            {
                Write(PathOf(GlobalFileName), globals);
                globalsDirty = false;
                wrote = true;
            }
            if (wrote)
            {
                onDiskAccess?.Invoke();
            }
        }

        // Writes the current store as it is in memory to "<current file><extension>"; 'from' (a version or a time) is noted in the copy.
        public static void Backup(string extension, int from)
        {
            string name = (currentFile ?? LegacyFileName) + extension;
            Write(PathOf(name), values, "backup from " + from.ToString(CultureInfo.InvariantCulture));
        }

        public static void RenameFile(string fromPath, string toPath)
        {
            if (File.Exists(fromPath))
            {
                File.Move(fromPath, toPath, true);
            }
        }

        public static bool HasKey(string key) => key != null && values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (key != null && values.Remove(key))
            {
                dirty = true;
            }
        }

        public static void DeleteAll()
        {
            dirty |= values.Count > 0;
            values.Clear();
        }

        public static void DeleteAllWithPrefix(string prefix)
        {
            foreach (string key in values.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
            {
                DeleteKey(key);
            }
        }

        public static BinaryTypes GetTypeOfKey(string key) => key != null && values.TryGetValue(key, out object value) ? TypeOf(value) : BinaryTypes.Invalid;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetDouble(string key, double value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static void SetByteArray(string key, byte[] value) => Set(key, (byte[])(value ?? new byte[0]).Clone());

        // A value of another type than asked reads as the default, as in Unity's PlayerPrefs.
        public static int GetInt(string key, int defaultValue = 0) => Get(values, key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(values, key, defaultValue);
        public static double GetDouble(string key, double defaultValue = 0.0) => Get(values, key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(values, key, defaultValue);
        public static byte[] GetByteArray(string key, byte[] defaultValue = null)
        {
            byte[] stored = Get<byte[]>(values, key, null);
            return stored != null ? (byte[])stored.Clone() : defaultValue;
        }

        public static bool HasGlobalKey(string key) => key != null && globals.ContainsKey(key);
        public static string GetGlobalString(string key, string defaultValue = "") => Get(globals, key, defaultValue);
        public static int GetGlobalInt(string key, int defaultValue = 0) => Get(globals, key, defaultValue);
        public static void SetGlobalString(string key, string value) => SetGlobal(key, value ?? "");
        public static void SetGlobalInt(string key, int value) => SetGlobal(key, value);

        public static bool HasLegacySave() => File.Exists(PathOf(LegacyFileName));

        // Loads the legacy file as the current store (kept in memory only) and puts the file aside as "<legacy>.prev", so it is read once.
        public static void LoadLegacySave()
        {
            string path = PathOf(LegacyFileName);
            values = Read(path) ?? new Dictionary<string, object>();
            currentFile = null;
            dirty = false;
            RenameFile(path, path + ".prev");
        }

        // Writes the loaded legacy store out as one file per profile ("p<N>.<key>" becomes "<key>" in "profile<N>.sav");
        // keys of no profile become global settings unless those already hold them. The current store is left empty.
        public static void SplitLegacySave()
        {
            var profiles = new SortedDictionary<int, Dictionary<string, object>>();
            var profileKey = new Regex(@"^p(\d+)\.(.+)$", RegexOptions.Singleline);
            foreach (var pair in values)
            {
                Match match = profileKey.Match(pair.Key);
                if (match.Success)
                {
                    int index = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    if (!profiles.TryGetValue(index, out var profile))
                    {
                        profile = new Dictionary<string, object>();
                        profiles[index] = profile;
                    }
                    profile[match.Groups[2].Value] = pair.Value;
                }
                else if (!globals.ContainsKey(pair.Key) && (pair.Value is string || pair.Value is int))
                {
                    SetGlobal(pair.Key, pair.Value);
                }
            }
            foreach (var profile in profiles)
            {
                Write(PathOf("profile" + profile.Key.ToString(CultureInfo.InvariantCulture) + ".sav"), profile.Value);
            }
            values = new Dictionary<string, object>();
            currentFile = null;
            dirty = false;
            Flush();
        }

        private static void Set(string key, object value)
        {
            values[key] = value;
            dirty = true;
        }

        private static void SetGlobal(string key, object value)
        {
            globals[key] = value;
            globalsDirty = true;
        }

        private static T Get<T>(Dictionary<string, object> store, string key, T defaultValue) =>
            key != null && store.TryGetValue(key, out object value) && value is T typed ? typed : defaultValue;

        private static BinaryTypes TypeOf(object value) => value switch
        {
            int _ => BinaryTypes.Int,
            float _ => BinaryTypes.Float,
            double _ => BinaryTypes.Double,
            string _ => BinaryTypes.String,
            byte[] _ => BinaryTypes.ByteArray,
            _ => BinaryTypes.Invalid,
        };

        private static string PathOf(string fileName) => Path.Combine(UnityEngine.Application.persistentDataPath, fileName);

        private static void Write(string path, Dictionary<string, object> store, string note = null)
        {
            var text = new StringBuilder();
            text.Append(Header).Append(note != null ? " " + note : "").Append('\n');
            foreach (var pair in store.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                text.Append(TypeOf(pair.Value)).Append(' ').Append(Escape(pair.Key)).Append('=').Append(Escape(Format(pair.Value))).Append('\n');
            }
            string temp = path + ".tmp";
            File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
            File.Move(temp, path, true);
        }

        // Null when the file does not exist; lines that do not parse are skipped.
        private static Dictionary<string, object> Read(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            var store = new Dictionary<string, object>();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int space = line.IndexOf(' ');
                int equals = UnescapedEquals(line, space + 1);
                if (line.StartsWith("#") || space < 0 || equals < 0 || !Enum.TryParse(line.Substring(0, space), out BinaryTypes type))
                {
                    continue;
                }
                object value = Parse(type, Unescape(line.Substring(equals + 1)));
                if (value != null)
                {
                    store[Unescape(line.Substring(space + 1, equals - space - 1))] = value;
                }
            }
            return store;
        }

        private static string Format(object value) => value switch
        {
            int i => i.ToString(CultureInfo.InvariantCulture),
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            byte[] b => Convert.ToBase64String(b),
            _ => value.ToString(),
        };

        private static object Parse(BinaryTypes type, string text)
        {
            switch (type)
            {
                case BinaryTypes.Int:
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : null;
                case BinaryTypes.Float:
                    return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : null;
                case BinaryTypes.Double:
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : null;
                case BinaryTypes.String:
                    return text;
                case BinaryTypes.ByteArray:
                    try
                    {
                        return Convert.FromBase64String(text);
                    }
                    catch (FormatException)
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }

        private static string Escape(string text) =>
            text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\=");

        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    result.Append(text[i]);
                }
            }
            return result.ToString();
        }

        private static int UnescapedEquals(string line, int start)
        {
            for (int i = Math.Max(start, 0); i < line.Length; i++)
            {
                if (line[i] == '\\')
                {
                    i++;
                }
                else if (line[i] == '=')
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
