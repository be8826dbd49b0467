// Stand-in of the Unity engine: Application, PlayerPrefs (kept in a file) and Debug (to the console).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class Application
    {
        private const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        /// <summary>
        /// Always true in this stub, while Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        /// <summary>$UNITY_PERSISTENT_DATA_PATH when set, else ".saves" under the current directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                return Path.GetFullPath(string.IsNullOrEmpty(path) ? ".saves" : path);
            }
        }
    }

    /// <summary>Saved values, read from persistentDataPath/PlayerPrefs.json on first use and written by Save().</summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
        }

        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        private static Store store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Store Data
        {
            get
            {
                if (store != null) return store;
                try
                {
                    if (File.Exists(FilePath)) store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), Json);
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                    Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
                }
                return store ??= new Store();
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Data.floats.Remove(key);
            Data.ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Data.ints.Remove(key);
            Data.floats[key] = value;
        }

        /// <summary>
        /// Only this call writes the file in this stub, while Unity also writes preferences to disk
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, Json));
        }

        /// <summary>Forgets the values in memory, so that they are read again from the file.</summary>
        internal static void Drop() => store = null;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// The context object is ignored here, while Unity uses it to highlight that object from
        /// the editor console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
    }
}
