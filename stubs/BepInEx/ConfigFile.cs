// Stand-in for BepInEx's config file: reads and writes the plain "[Section]" / "Key = value" file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>
        /// Reads the values already in the file; saveOnInit writes the file at once.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                    else if (!line.StartsWith("#") && eq > 0) stored[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// An entry already bound is returned; else a value already stored under section and key is
        /// used, or the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntryBase bound = entries.Find(e => e.Section == section && e.Key == key);
            if (bound != null) return (ConfigEntry<T>)bound;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (stored.TryGetValue(section + "." + key, out string text))
            {
                try
                {
                    entry.BoxedValue = Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Only entries bound so far are written, so values read from the file under keys nobody
        /// has bound are dropped on the next save, while BepInEx keeps such orphaned entries; no
        /// header, setting type or default value lines are written either.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using (StreamWriter writer = new StreamWriter(ConfigFilePath))
            {
                foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section).OrderBy(g => g.Key))
                {
                    writer.WriteLine($"[{section.Key}]");
                    writer.WriteLine();
                    foreach (ConfigEntryBase entry in section)
                    {
                        writer.WriteLine($"## {entry.Description}");
                        writer.WriteLine($"{entry.Key} = {(entry.BoxedValue is bool b ? (b ? "true" : "false") : Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture))}");
                        writer.WriteLine();
                    }
                }
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, string description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; set; }
    }

    /// <summary>
    /// Setting Value saves the file.
    /// </summary>
    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, string description, T defaultValue)
            : base(configFile, section, key, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get => value;
            set => this.value = (T)value;
        }
    }
}
