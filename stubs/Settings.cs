// Stand-in for the Xam.Plugins.Settings package (not served here): CrossSettings.Current keeps
// string and bool values in a JSON file under the user's local application data folder, so they
// survive a restart of the app.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Plugin.Settings.json");

        Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (this)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue) =>
            bool.TryParse(GetValueOrDefault(key, (string)null), out var value) ? value : defaultValue;

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (this)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return true;
            }
        }

        public bool AddOrUpdateValue(string key, bool value) => AddOrUpdateValue(key, value.ToString());
    }
}
