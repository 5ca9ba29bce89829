// Stand-in for the BepInEx plugin loader (BepInEx, BepInEx.Configuration, BepInEx.Logging):
// the plugin base class, its log, and a configuration file that really reads and writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        /// <summary>The game folder's BepInEx folder; the host sets it.</summary>
        public static string BepInExRootPath = Path.GetFullPath("BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public class PluginInfo
    {
        public string Location;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;
        public ManualLogSource(string name) { SourceName = name; }
        /// <summary>
        /// Lines go straight to the console here, whereas BepInEx passes them through its log
        /// listeners.
        /// </summary>
        void Log(string level, object data) { Console.WriteLine("[" + level + ":" + SourceName + "] " + data); }
        public void LogInfo(object data) { Log("Info   ", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error  ", data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) { return o != null && o.Section == Section && o.Key == Key; }
        public override bool Equals(object o) { return Equals(o as ConfigDefinition); }
        public override int GetHashCode() { return (Section + "\n" + Key).GetHashCode(); }
        public override string ToString() { return Section + "." + Key; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object v);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// BepInEx rejects a minimum that is not below the maximum; this stub accepts any pair.
        /// </summary>
        public AcceptableValueRange(T min, T max) { MinValue = min; MaxValue = max; }
        public override object Clamp(object v)
        {
            var x = (T)v;
            return x.CompareTo(MinValue) < 0 ? MinValue : x.CompareTo(MaxValue) > 0 ? MaxValue : x;
        }
        public override string ToDescriptionString() { return "# Acceptable value range: From " + ConfigFile.Write(MinValue) + " to " + ConfigFile.Write(MaxValue); }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptable = null) { Description = description; AcceptableValues = acceptable; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; internal set; }
        public ConfigDefinition Definition { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public object DefaultValue { get; internal set; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }
        public string GetSerializedValue() { return ConfigFile.Write(BoxedValue); }
        /// <summary>
        /// A value that does not parse throws here, whereas BepInEx logs a warning and ignores the
        /// value.
        /// </summary>
        public void SetSerializedValue(string s) { BoxedValue = ConfigFile.Read(s, SettingType); }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        public override Type SettingType => typeof(T);
        public T Value
        {
            get { return value; }
            set
            {
                var v = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (Equals(v, this.value)) return;
                this.value = v;
                // This stub has no SettingChanged event, while BepInEx raises one on every change.
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }
        public override object BoxedValue { get { return Value; } set { Value = (T)value; } }
    }

    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        /// <summary>Values read from the file that no Bind has claimed yet.</summary>
        readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string path, bool saveOnInit)
        {
            ConfigFilePath = path;
            if (File.Exists(path)) Reload();
            else if (saveOnInit) Save();
        }

        public ICollection<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition d] => entries[d];

        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                string l = raw.Trim();
                if (l.StartsWith("#") || l.Length == 0) continue;
                if (l.StartsWith("[") && l.EndsWith("]")) { section = l.Substring(1, l.Length - 2); continue; }
                int eq = l.IndexOf('=');
                if (eq < 0) continue;
                var d = new ConfigDefinition(section, l.Substring(0, eq).Trim());
                string v = l.Substring(eq + 1).Trim();
                if (entries.TryGetValue(d, out var e)) e.SetSerializedValue(v); else orphans[d] = v;
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T def, string description)
        {
            return Bind(section, key, def, new ConfigDescription(description));
        }

        /// <summary>A value already in the file wins over the default, so settings survive a restart.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T def, ConfigDescription desc)
        {
            var d = new ConfigDefinition(section, key);
            if (entries.TryGetValue(d, out var old)) return (ConfigEntry<T>)old;
            var e = new ConfigEntry<T> { ConfigFile = this, Definition = d, Description = desc, DefaultValue = def };
            bool save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            e.Value = def;
            if (orphans.TryGetValue(d, out var s))
            {
                try { e.SetSerializedValue(s); } catch (Exception) { }
                orphans.Remove(d);
            }
            SaveOnConfigSet = save;
            entries[d] = e;
            if (save) Save();
            return e;
        }

        /// <summary>
        /// The file is written with no header naming the owning plugin, while BepInEx writes one
        /// when it knows the plugin.
        /// </summary>
        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var g in entries.Values.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(g.Key).Append("]\n\n");
                foreach (var e in g)
                {
                    if (!string.IsNullOrEmpty(e.Description.Description)) sb.Append("## ").Append(e.Description.Description.Replace("\n", "\n## ")).Append('\n');
                    sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    sb.Append("# Default value: ").Append(Write(e.DefaultValue)).Append('\n');
                    if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    sb.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal static string Write(object v)
        {
            if (v is bool b) return b ? "true" : "false";
            if (v is IFormattable f) return v is Enum ? v.ToString() : f.ToString(null, CultureInfo.InvariantCulture);
            return v?.ToString() ?? "";
        }

        internal static object Read(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return bool.Parse(s);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }
}
