// Stand-in for Xam.Plugins.Settings: the shared settings, kept in a JSON file.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// This stub keeps every setting in a settings.json file under Folder, which has no counterpart
    /// in the plugin; the plugin stores settings in each platform's own preference store.
    /// </summary>
    public static class CrossSettings
    {
        static readonly object sync = new object();
        static string folder;
        static ISettings current;

        /// <summary>Folder of settings.json: MIMETRO_DATA if set, else "MimeTro" under the local app data. Setting it reloads the settings from there.</summary>
        public static string Folder
        {
            get
            {
                return folder ?? (folder = Environment.GetEnvironmentVariable("MIMETRO_DATA") is string env && env.Length > 0
                    ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MimeTro"));
            }
            set
            {
                lock (sync)
                {
                    folder = value;
                    current = null;
                }
            }
        }

        public static ISettings Current
        {
            get
            {
                lock (sync)
                {
                    return current ?? (current = new FileSettings(Path.Combine(Folder, "settings.json")));
                }
            }
        }
    }

    /// <summary>Settings read from a JSON file at first use and written back on every change.</summary>
    public class FileSettings : ISettings
    {
        readonly string path;
        JObject values;

        public FileSettings(string path)
        {
            this.path = path;
        }

        JObject Values
        {
            get { return values ?? (values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject()); }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            lock (this)
            {
                JToken token;
                return Values.TryGetValue(key, out token) && token.Type != JTokenType.Null ? token.ToObject<T>() : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (this)
            {
                if (value == null)
                {
                    return Delete(key);
                }
                var token = JToken.FromObject(value);
                JToken old;
                if (Values.TryGetValue(key, out old) && JToken.DeepEquals(old, token))
                {
                    return false;
                }
                Values[key] = token;
                Save();
                return true;
            }
        }

        public void Remove(string key)
        {
            lock (this)
            {
                Delete(key);
            }
        }

        bool Delete(string key)
        {
            if (!Values.Remove(key))
            {
                return false;
            }
            Save();
            return true;
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var temp = path + ".tmp";
            File.WriteAllText(temp, Values.ToString(Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
