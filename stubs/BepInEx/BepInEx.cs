// Stand-in for the BepInEx plug-in loader: the plug-in attribute and base class, a config file a player can
// edit at BepInEx/config/<GUID>.cfg under the working folder, and a log source that writes to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// This stub writes straight to standard output; BepInEx instead hands each message to its
        /// log listeners, such as the console and the log file.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        /// <summary>
        /// This stub accepts a minimum that is not below the maximum; BepInEx's
        /// AcceptableValueRange throws ArgumentException for that.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            string.Format(CultureInfo.InvariantCulture, "# Acceptable value range: From {0} to {1}", MinValue, MaxValue);
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public object DefaultValue { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        internal abstract object Boxed { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public T Value
        {
            get => _value;
            set => _value = Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        internal override object Boxed { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0) stored[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The value comes from the file when it holds the key, else the default; the file is written back.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key again makes a second entry here, and Save writes
            // both; BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T> { Section = section, Key = key, DefaultValue = defaultValue, Description = configDescription };
            entry.Value = defaultValue;
            if (stored.TryGetValue(section + "." + key, out string text))
            {
                try { entry.Boxed = Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception) { } // A value that doesn't parse keeps the default, as the loader does.
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        private void Save()
        {
            var file = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
            {
                file.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    file.AppendLine("## " + entry.Description?.Description);
                    file.AppendLine("# Setting type: " + entry.DefaultValue.GetType().Name);
                    file.AppendLine("# Default value: " + Convert.ToString(entry.DefaultValue, CultureInfo.InvariantCulture));
                    if (entry.Description?.AcceptableValues != null) file.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    file.AppendLine(entry.Key + " = " + Convert.ToString(entry.Boxed, CultureInfo.InvariantCulture)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
        }
    }
}
