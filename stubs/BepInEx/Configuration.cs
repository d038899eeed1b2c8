/*
 * Stand-in for BepInEx.Configuration: a ConfigFile that reads and writes its .cfg in BepInEx's
 * text form ([Section], "## description", "# Setting type", "# Default value",
 * "# Acceptable value range", "Key = value"), its entries, definitions, descriptions, the
 * AcceptableValueRange clamp and the text converter (invariant culture).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private bool _disableSaving;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public BepInPlugin OwnerMetadata { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>The bound entries, in binding order.</summary>
        public Dictionary<ConfigDefinition, ConfigEntryBase> Entries { get; } = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        /// <summary>Raw text of keys read from the file that no Bind has claimed.</summary>
        public Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// BepInEx throws an ArgumentException here for a type TomlTypeConverter cannot convert;
        /// this stub binds any T, and an unsupported type only fails later, when Save throws
        /// NotSupportedException.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            if (Entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }

            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription ?? ConfigDescription.Empty);
            Entries[definition] = entry;
            if (OrphanedEntries.TryGetValue(definition, out string stored))
            {
                _disableSaving = true;
                entry.SetSerializedValue(stored);
                _disableSaving = false;
                OrphanedEntries.Remove(definition);
            }
            else if (SaveOnConfigSet)
            {
                Save();
            }

            return entry;
        }

        /// <summary>Reads the file again: bound entries take its values, other keys become orphans.</summary>
        public void Reload()
        {
            // BepInEx raises ConfigFile.ConfigReloaded after a reload; this stub has no such
            // event.
            OrphanedEntries.Clear();
            _disableSaving = true;
            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }

                string[] split = line.Split(new[] { '=' }, 2);
                if (split.Length != 2)
                {
                    continue;
                }

                var definition = new ConfigDefinition(section, split[0].Trim());
                string value = split[1].Trim();
                if (Entries.TryGetValue(definition, out ConfigEntryBase entry))
                {
                    entry.SetSerializedValue(value);
                }
                else
                {
                    OrphanedEntries[definition] = value;
                }
            }

            _disableSaving = false;
        }

        /// <summary>Writes the bound entries and the remaining orphans, sections in name order.</summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var text = new StringBuilder();
            using (var writer = new StringWriter(text))
            {
                if (OwnerMetadata != null)
                {
                    writer.WriteLine($"## Settings file was created by plugin {OwnerMetadata.Name} v{OwnerMetadata.Version}");
                    writer.WriteLine($"## Plugin GUID: {OwnerMetadata.GUID}");
                    writer.WriteLine();
                }

                var all = Entries.Select(kv => (Definition: kv.Key, Entry: kv.Value, Value: kv.Value.GetSerializedValue()))
                    .Concat(OrphanedEntries.Select(kv => (Definition: kv.Key, Entry: (ConfigEntryBase)null, Value: kv.Value)));
                foreach (var section in all.GroupBy(x => x.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    writer.WriteLine($"[{section.Key}]");
                    foreach (var item in section)
                    {
                        writer.WriteLine();
                        item.Entry?.WriteDescription(writer);
                        writer.WriteLine($"{item.Definition.Key} = {item.Value}");
                    }

                    writer.WriteLine();
                }
            }

            File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
        }

        internal void OnSettingChanged()
        {
            if (SaveOnConfigSet && !_disableSaving)
            {
                Save();
            }
        }
    }

    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// This stub takes any section and key; BepInEx throws for null names, names with leading
        /// or trailing whitespace, and names holding characters such as '=', '[' or a newline.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other)
        {
            return other is not null && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

        public override int GetHashCode() => HashCode.Combine(Section, Key);

        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a?.Equals(b) ?? b is null;

        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);

        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public static ConfigDescription Empty { get; } = new ConfigDescription(string.Empty);

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; }

        public abstract object Clamp(object value);

        public abstract bool IsValid(object value);

        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// This stub accepts any bounds; BepInEx throws when either bound is null or minValue is
        /// not lower than maxValue.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }

            if (MaxValue.CompareTo(value) < 0)
            {
                return MaxValue;
            }

            return value;
        }

        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + TomlTypeConverter.ConvertToString(MinValue, typeof(T))
                + " to " + TomlTypeConverter.ConvertToString(MaxValue, typeof(T));
        }
    }

    public abstract class ConfigEntryBase
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        /// <summary>
        /// BepInEx throws here when the description's AcceptableValues is for another type than the
        /// setting; this stub does not check.
        /// </summary>
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }

        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        /// <summary>Parses text from the file; a value that does not parse is logged and ignored.</summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);
            }
            catch (Exception e)
            {
                Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}");
            }
        }

        protected object ClampValue(object value)
        {
            return Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
        }

        public void WriteDescription(TextWriter writer)
        {
            if (!string.IsNullOrEmpty(Description.Description))
            {
                writer.WriteLine("## " + Description.Description.Replace("\n", "\n## "));
            }

            writer.WriteLine("# Setting type: " + SettingType.Name);
            writer.WriteLine("# Default value: " + TomlTypeConverter.ConvertToString(DefaultValue, SettingType));
            if (Description.AcceptableValues != null)
            {
                writer.WriteLine(Description.AcceptableValues.ToDescriptionString());
            }
            else if (SettingType.IsEnum)
            {
                // For a [Flags] enum, BepInEx adds a line saying several values may be set,
                // separated by commas; this stub writes only the names.
                writer.WriteLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _typedValue;

        public ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _typedValue = (T)ClampValue(defaultValue);
        }

        public event EventHandler SettingChanged;

        /// <summary>Setting clamps; a changed value raises SettingChanged and saves the file.</summary>
        public T Value
        {
            get => _typedValue;
            set
            {
                value = (T)ClampValue(value);
                if (Equals(_typedValue, value))
                {
                    return;
                }

                _typedValue = value;
                // Handlers get EventArgs.Empty here, while BepInEx passes a
                // SettingChangedEventArgs naming the changed entry and also raises a
                // SettingChanged event on ConfigFile, which this stub lacks.
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    /// <summary>Text form of the setting types: bool, int, float, double, string, enums, KeyboardShortcut.</summary>
    public static class TomlTypeConverter
    {
        /// <summary>
        /// This stub converts only bool, int, float, double, string, enums and KeyboardShortcut;
        /// BepInEx also handles other numeric types and Unity types such as Color and Vector3,
        /// which throw NotSupportedException here.
        /// </summary>
        public static string ConvertToString(object value, Type type)
        {
            if (type == typeof(bool))
            {
                return (bool)value ? "true" : "false";
            }

            if (type == typeof(int) || type == typeof(float) || type == typeof(double))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (type == typeof(string))
            {
                return Escape((string)value);
            }

            if (type.IsEnum)
            {
                return value.ToString();
            }

            if (type == typeof(KeyboardShortcut))
            {
                return ((KeyboardShortcut)value).Serialize();
            }

            throw new NotSupportedException("No config converter for type " + type.Name);
        }

        public static object ConvertToValue(string value, Type type)
        {
            if (type == typeof(bool))
            {
                return bool.Parse(value);
            }

            if (type == typeof(int))
            {
                return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }

            if (type == typeof(float))
            {
                return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            if (type == typeof(double))
            {
                return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            if (type == typeof(string))
            {
                return Unescape(value);
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, value, true);
            }

            if (type == typeof(KeyboardShortcut))
            {
                return KeyboardShortcut.Deserialize(value);
            }

            throw new NotSupportedException("No config converter for type " + type.Name);
        }

        /// <summary>
        /// This stub escapes only backslash, newline, carriage return and tab; BepInEx's escaping
        /// also covers quotes and other control characters.
        /// </summary>
        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: sb.Append(c); break;
                }
            }

            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    sb.Append(c);
                    continue;
                }

                char next = text[++i];
                switch (next)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    default: sb.Append(next); break;
                }
            }

            return sb.ToString();
        }
    }
}
