// Stand-in for Unity (stubs/): PlayerPrefs, int values per key, kept in a file under
// Application.persistentDataPath (written on Save, read on first use).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.txt";
        static Dictionary<string, int> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        /// <summary>The values, read from the file (one "int TAB key" a line) on first use.</summary>
        static Dictionary<string, int> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, int>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0 && int.TryParse(line.Substring(0, tab), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                            values[Uri.UnescapeDataString(line.Substring(tab + 1))] = v;
                    }
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int v) ? v : defaultValue;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> kv in Values)
                lines.Add(kv.Value.ToString(CultureInfo.InvariantCulture) + "\t" + Uri.EscapeDataString(kv.Key));
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>Forgets the in-memory values; the next use reads the file again.</summary>
        internal static void ResetCache() => values = null;
    }
}
