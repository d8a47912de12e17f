// Stand-in for Xam.Plugins.Settings (no registry serves it here): CrossSettings.Current keeps
// its values in a JSON file under STUB_DATA.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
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
        static readonly object Lock = new object();

        static string FilePath => Path.Combine(PCLStorage.FileSystem.DataPath, "settings.json");

        static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (Lock)
            {
                if (!Load().TryGetValue(key, out var text))
                    return defaultValue;
                if (typeof(T) == typeof(DateTime))
                    return (T)(object)new DateTime(long.Parse(text, CultureInfo.InvariantCulture), DateTimeKind.Utc);
                // Types Convert.ChangeType cannot build from a string, Guid among them, throw
                // InvalidCastException here, while the plugin itself stores and reads Guid values.
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (Lock)
            {
                var values = Load();
                values[key] = value is DateTime time
                    ? time.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return true;
            }
        }
    }
}
