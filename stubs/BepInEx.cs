// Stand-in for BepInEx, the plug-in loader, which can't run here: only the members that GuildPack
// calls. Settings are really written to and read from a plain text file in BepInEx's form.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are dropped here, while BepInEx's attribute keeps both as properties
        /// and parses Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = "";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>()!.GUID;
            Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
        }

        public Configuration.ConfigFile Config { get; }
    }

    public static class ThreadingHelper
    {
        public static ISynchronizeInvoke SynchronizingObject { get; } = new RunAtOnce();

        // The loader's main-thread queue is not there: what is handed in runs on the caller's thread.
        private class RunAtOnce : ISynchronizeInvoke
        {
            public bool InvokeRequired => false;
            public IAsyncResult BeginInvoke(Delegate method, object?[]? args) => Task.FromResult(Invoke(method, args));
            public object? EndInvoke(IAsyncResult result) => ((Task<object?>)result).Result;
            public object? Invoke(Delegate method, object?[]? args) => method.DynamicInvoke(args);
        }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogDebug(object data) => Log("Debug", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.Out.WriteLine($"[{level}:{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public record ConfigDefinition(string Section, string Key);

    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }

        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        // Booleans are written in lower case, as in BepInEx's files.
        public string GetSerializedValue()
        {
            string text = TypeDescriptor.GetConverter(SettingType).ConvertToInvariantString(BoxedValue)!;
            return BoxedValue is bool ? text.ToLowerInvariant() : text;
        }

        public void SetSerializedValue(string value) =>
            BoxedValue = TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(value)!;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), description)
        {
            _value = defaultValue;
        }

        public event EventHandler? SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                // This stub neither clamps the value to AcceptableValues nor saves the file on a
                // change. BepInEx does both, saving when SaveOnConfigSet is on, as it is by
                // default. Here the file is written only by Bind and Save.
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => _value!;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
        private Dictionary<ConfigDefinition, string> _fileValues = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (File.Exists(path)) _fileValues = Read();
        }

        public event EventHandler<SettingChangedEventArgs>? SettingChanged;

        internal void OnSettingChanged(ConfigEntryBase entry) => SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
        {
            ConfigDefinition definition = new(section, key);
            if (_entries.TryGetValue(definition, out ConfigEntryBase? bound)) return (ConfigEntry<T>)bound;
            ConfigEntry<T> entry = new(this, definition, defaultValue, configDescription ?? new ConfigDescription(""));
            if (_fileValues.TryGetValue(definition, out string? text)) entry.SetSerializedValue(text);
            _entries.Add(definition, entry);
            Save();
            return entry;
        }

        public void Reload()
        {
            _fileValues = Read();
            foreach (ConfigEntryBase entry in _entries.Values)
            {
                if (_fileValues.TryGetValue(entry.Definition, out string? text)) entry.SetSerializedValue(text);
            }
        }

        /// <summary>
        /// This stub writes only bound entries, with just a description line each. BepInEx also
        /// keeps values read for keys never bound, and writes each setting's type and default
        /// value.
        /// </summary>
        public void Save()
        {
            using StreamWriter writer = new(_path);
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.Values.GroupBy(entry => entry.Definition.Section))
            {
                writer.WriteLine($"[{section.Key}]");
                writer.WriteLine();
                foreach (ConfigEntryBase entry in section)
                {
                    writer.WriteLine($"## {entry.Description.Description}");
                    writer.WriteLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}");
                    writer.WriteLine();
                }
            }
        }

        private Dictionary<ConfigDefinition, string> Read()
        {
            Dictionary<ConfigDefinition, string> values = new();
            string section = "";
            foreach (string rawLine in File.ReadAllLines(_path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1];
                }
                else if (!line.StartsWith('#') && line.IndexOf('=') is var split and > 0)
                {
                    values[new ConfigDefinition(section, line[..split].Trim())] = line[(split + 1)..].Trim();
                }
            }
            return values;
        }
    }
}
