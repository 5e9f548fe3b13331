// Stand-in for the Unity engine: PlayerPrefs (key/value settings kept in <persistentDataPath>/PlayerPrefs.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // Each value is stored with its kind ("i:", "f:" or "s:" before the text); every change is written at once.
    public sealed class PlayerPrefs
    {
        private static Dictionary<string, string> s_values;
        private static string s_loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (s_values == null || s_loadedFrom != path)
                {
                    s_loadedFrom = path;
                    s_values = new Dictionary<string, string>();
                    if (File.Exists(path))
                    {
                        try
                        {
                            s_values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                        }
                    }
                }
                return s_values;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key, int defaultValue)
        {
            string stored;
            if (Values.TryGetValue(key, out stored) && stored.StartsWith("i:") && int.TryParse(stored.Substring(2), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                return value;
            }
            return defaultValue;
        }

        public static void Save()
        {
            if (s_values == null)
            {
                return;
            }
            string path = FilePath;
            File.WriteAllText(path, JsonSerializer.Serialize(s_values, new JsonSerializerOptions { WriteIndented = true }));
            s_loadedFrom = path;
        }

        private static void Set(string key, string stored)
        {
            Values[key] = stored;
            // Unity keeps changes in memory until Save() or quitting; this stub rewrites the whole
            // file on every set.
            Save();
        }

        // Forgets what is in memory so the next access reads the file again (PlayerLoop.Reset).
        internal static void ReloadFromDisk()
        {
            s_values = null;
            s_loadedFrom = null;
        }
    }
}
