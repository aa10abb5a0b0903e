// Stands in for Xam.Plugins.Settings (Plugin.Settings): values kept per file name in <Personal folder>/<fileName>.json
// (Personal is $HOME/Documents on .NET 8+; created when missing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only string and bool overloads are declared here. The plugin's ISettings also covers other
    /// value types and has Remove, Clear and Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        private static readonly object FileLock = new object();

        private static string GetPath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), (fileName ?? "Settings") + ".json");
        }

        private static Dictionary<string, string> Read(string path)
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            lock (FileLock)
            {
                return Read(GetPath(fileName)).TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            return bool.TryParse(GetValueOrDefault(key, null, fileName), out var value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (FileLock)
            {
                var path = GetPath(fileName);
                var values = Read(path);
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
                return true;
            }
        }

        /// <summary>
        /// Bools are stored as the strings True and False, which bool.TryParse reads back. On
        /// Android the plugin stores them as typed shared preferences instead.
        /// </summary>
        public bool AddOrUpdateValue(string key, bool value, string fileName = null)
        {
            return AddOrUpdateValue(key, value.ToString(), fileName);
        }
    }
}
