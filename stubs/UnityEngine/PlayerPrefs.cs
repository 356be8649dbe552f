// Stand-in for Unity's UnityEngine.PlayerPrefs (plain: kept in PlayerPrefs.txt in Application.persistentDataPath; see README).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // key -> (type tag 'i', 'f' or 's', value text)
        static Dictionary<string, KeyValuePair<char, string>> s_values;
        static string s_loadedFrom;

        // After an engine reset the values are read again from the file.
        static PlayerPrefs() { Engine.OnReset += () => { s_values = null; s_loadedFrom = null; }; }

        /// <summary>
        /// Unity keeps these values in the platform's own store, such as the registry on Windows or
        /// a plist on macOS, but this stub keeps them in a tab-separated text file under
        /// persistentDataPath.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, KeyValuePair<char, string>> Values
        {
            get
            {
                string file = FilePath;
                if (s_values == null || s_loadedFrom != file)
                {
                    s_values = new Dictionary<string, KeyValuePair<char, string>>();
                    s_loadedFrom = file;
                    if (File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3 || parts[0].Length != 1) continue;
                            s_values[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
                        }
                    }
                }
                return s_values;
            }
        }

        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.Key == 'i' && int.TryParse(v.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : defaultValue;

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values) sb.Append(kv.Value.Key).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
            File.WriteAllText(FilePath, sb.ToString());
        }

        static void Set(string key, char type, string value)
        {
            Values[key] = new KeyValuePair<char, string>(type, value);
            // Every set rewrites the whole file at once here, whereas Unity holds changes in
            // memory until Save is called or the application quits.
            Save();
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
