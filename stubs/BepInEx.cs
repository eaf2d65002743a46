// Stand-in for BepInEx, the loader that hosts the plugin, which can't be had here: its attributes,
// the plugin base class, the config file under BepInEx/config in the working folder, and the log,
// written to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string dependencyGuid) { DependencyGUID = dependencyGuid; }

        public string DependencyGUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string processName) { ProcessName = processName; }

        public string ProcessName { get; }
    }

    /// <summary>Takes its GUID and name from [BepInPlugin] for its config file and its log.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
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
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
        internal abstract string Text { get; }
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Unlike BepInEx, whose AcceptableValueRange throws when the minimum is not below the
        /// maximum, this stub accepts any pair.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public T MinValue { get; }
        public T MaxValue { get; }

        internal override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        internal override string Text => string.Format(CultureInfo.InvariantCulture, "From {0} to {1}", MinValue, MaxValue);
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;
        internal ConfigFile File;
        internal abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        /// <summary>Clamped to the entry's acceptable range, then saved.</summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
                File.Save();
            }
        }

        internal override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>
    /// Reads "[Section]" then "Key = value" lines; each Bind takes the file's value for its key, or
    /// the default, and the file is written back with every bound entry and its description.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!System.IO.File.Exists(path)) return;
            string section = "";
            foreach (string raw in System.IO.File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && eq > 0) _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, while BepInEx returns
        /// the entry already bound for that key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = configDescription, File = this };
            _entries.Add(entry);
            object value = defaultValue;
            if (_read.TryGetValue(section + "." + key, out string text))
            {
                try { value = Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            entry.BoxedValue = value;
            return entry;
        }

        /// <summary>
        /// Keys read from the file but never bound are not written back here, whereas BepInEx keeps
        /// such orphaned entries when it saves.
        /// </summary>
        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using (var w = new StreamWriter(_path))
                foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
                {
                    w.WriteLine($"[{section.Key}]");
                    foreach (ConfigEntryBase e in section)
                    {
                        w.WriteLine();
                        w.WriteLine("## " + e.Description.Description);
                        if (e.Description.AcceptableValues != null) w.WriteLine("# Acceptable value range: " + e.Description.AcceptableValues.Text);
                        w.WriteLine($"{e.Key} = {Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture)}");
                    }
                    w.WriteLine();
                }
        }
    }
}
