// Stand-in for BepInEx 6 (IL2CPP), which cannot be had here: only the members PocketVehicles calls.
// No config file on disk: the example's `set` stands for the user editing a setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The guid and version are dropped here, while the BepInEx attribute keeps them as GUID
        /// and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => Name = name;

        public string Name { get; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin() => Log = new(GetType().GetCustomAttribute<BepInPlugin>().Name);

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; } = new();

        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Fatal, Error, Warning, Message, Info, Debug }

    /// <summary>Writes each line to the console as BepInEx's console does.</summary>
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) => _name = name;

        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{_name}] {data}");
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase { }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) { }
    }

    public abstract class ConfigEntryBase
    {
        public abstract void SetSerializedValue(string value);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public ConfigEntry(T value) => _value = value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Text that cannot be converted throws here, while BepInEx catches the failed conversion
        /// and logs a warning.
        /// </summary>
        public override void SetSerializedValue(string value) => Value = (T)(typeof(T).IsEnum
            ? Enum.Parse(typeof(T), value, true)
            : Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new();

        public ConfigEntryBase this[string section, string key] => _entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same section and key again replaces the entry here, while BepInEx returns
        /// the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(defaultValue);
            _entries[(section, key)] = entry;
            return entry;
        }
    }
}
