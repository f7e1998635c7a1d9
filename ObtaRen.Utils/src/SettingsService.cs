using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;

namespace ObtaRen.Utils
{
    /// <summary>
    /// Values are stored as JSON strings keyed by name, so any type Newtonsoft.Json can round-trip
    /// can be kept.
    /// </summary>
    public interface ISettingsService
    {
        T GetSetting<T>(string key, T defaultValue = default(T));
        void SetSetting<T>(string key, T value);
    }

    public class SettingsService : ISettingsService
    {
        private readonly IFileSystem fileSystem;
        private readonly object syncObj = new object();

        private const string SettingsFile = "settings.dat";

        /// <summary>
        /// Settings load once, synchronously, here; a missing or unreadable file leaves an empty
        /// set rather than throwing.
        /// </summary>
        public SettingsService(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
            LoadSettings();
        }

        #region Methods

        public T GetSetting<T>(string key, T defaultValue = default)
        {
            // Only a missing key returns defaultValue; a stored key is always deserialized, even
            // if it holds JSON null. The lock keeps the read off a dictionary being changed.
            string json;
            lock (syncObj)
            {
                if (!settings.TryGetValue(key, out json))
                {
                    return defaultValue;
                }
            }

            return JsonConvert.DeserializeObject<T>(json ?? "");
        }

        public void SetSetting<T>(string key, T value)
        {
            // A null reference removes the key, so later reads get the caller's default.
            // Nullable<T> is a value type, so a null int? is stored as "null" instead.
            // The change and the file write it causes go under one lock, so concurrent calls
            // neither corrupt the dictionary nor let an older copy overwrite a newer file.
            lock (syncObj)
            {
                if (!typeof(T).IsValueType && value is null)
                {
                    settings.Remove(key);
                }
                else
                {
                    settings[key] = JsonConvert.SerializeObject(value, Formatting.Indented);
                    Logger.Info($"Saved setting {key}");
                }

                // Every change rewrites the whole file.
                SaveSettings();
            }
        }

        private void LoadSettings()
        {
            try
            {
                if (!fileSystem.FileExists(SettingsFile))
                {
                    Logger.Info("No settings file");
                    return;
                }

                var loadedJson = fileSystem.ReadFromFile(SettingsFile);
                var jsonString = Encoding.UTF8.GetString(loadedJson);
                settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString) ?? new Dictionary<string, string>();
            }
            catch (Exception e)
            {
                Logger.Error("Could not read settings", e);
            }
        }

        private void SaveSettings()
        {
            try
            {
                // Serializes a copy of the dictionary; SetSetting holds the lock around the copy too.
                var json = JsonConvert.SerializeObject(new Dictionary<string, string>(settings));
                var bytes = Encoding.UTF8.GetBytes(json);

                lock (syncObj)
                {
                    fileSystem.SaveToFile(SettingsFile, bytes);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not save settings", e);
            }
        }

        #endregion

        #region Properties

        private Dictionary<string, string> settings = new Dictionary<string, string>();

        #endregion
    }
}
