// Stand-in for Xam.Plugins.Settings (no registry here serves it): the values live in one JSON
// file, prefs.json, in the device folder named by the environment variable FOM_DEVICE (else the
// current folder), so they last across restarts and one folder is one device.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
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

        class FileSettings : ISettings
        {
            readonly object locker = new object();

            static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("FOM_DEVICE") ?? ".", "prefs.json");

            JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

            public T GetValueOrDefault<T>(string key, T defaultValue)
            {
                lock (locker)
                {
                    JToken value = Load()[key];
                    return value == null ? defaultValue : value.ToObject<T>();
                }
            }

            public bool AddOrUpdateValue<T>(string key, T value)
            {
                lock (locker)
                {
                    JObject values = Load();
                    values[key] = JToken.FromObject(value);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                    File.WriteAllText(FilePath, values.ToString());
                    return true;
                }
            }
        }
    }
}
