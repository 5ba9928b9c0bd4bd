/*
 * Stand-in for BepInEx.Configuration: a config file of "[Section]" headers and "Key = value" lines,
 * typed entries with SettingChanged, value ranges, keyboard shortcuts, and the non-public
 * OrphanedEntries that keeps keys read from the file that no entry claims. Not BepInEx.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// This stub accepts any section and key text, unlike BepInEx, which throws on null names or on
    /// characters such as '=' or brackets.
    /// </summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && other.Section == Section && other.Key == Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode[] keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) =>
            keys = new[] { mainKey }.Concat(modifiers ?? new KeyCode[0]).ToArray();

        public static KeyboardShortcut Empty => new KeyboardShortcut(KeyCode.None);
        public KeyCode MainKey => keys == null ? KeyCode.None : keys[0];
        public IEnumerable<KeyCode> Modifiers => keys == null ? new KeyCode[0] : keys.Skip(1);

        public override string ToString() =>
            MainKey == KeyCode.None ? "None" : string.Join(" + ", new[] { MainKey }.Concat(Modifiers).Select(k => k.ToString()).ToArray());

        /// <summary>
        /// This stub splits only on '+' and spaces, and an unknown key name throws. BepInEx also
        /// splits on ',', ';' and '|', and logs a bad shortcut and returns Empty.
        /// </summary>
        public static KeyboardShortcut Deserialize(string text)
        {
            var parsed = text.Split(new[] { '+', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
            return parsed.Length == 0 ? Empty : new KeyboardShortcut(parsed[0], parsed.Skip(1).ToArray());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Serialize(BoxedValue, SettingType);

        /// <summary>Text that does not parse is logged and leaves the value as it was.</summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = Deserialize(value.Trim(), SettingType);
            }
            catch (Exception e)
            {
                Console.WriteLine($"[Warning:BepInEx] Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}");
            }
        }

        internal static string Serialize(object value, Type type) => value switch
        {
            bool b => b ? "true" : "false",
            float f => f.ToString(CultureInfo.InvariantCulture),
            Color c => ColorUtility.ToHtmlStringRGB(c) + ((int)Math.Round(c.a * 255)).ToString("X2"),
            _ => value?.ToString() ?? "",
        };

        internal static object Deserialize(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            // Only 6 or 8 hex digits parse here, unlike Unity's ColorUtility.TryParseHtmlString,
            // which BepInEx uses and which also takes colour names and 3 or 4 digit forms.
            if (type == typeof(Color))
            {
                var hex = text.TrimStart('#');
                float Part(int i) => i + 2 <= hex.Length ? int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
                if (hex.Length != 6 && hex.Length != 8) throw new FormatException("Not a colour: " + text);
                return new Color(Part(0), Part(2), Part(4), Part(6));
            }
            throw new NotSupportedException("No converter for " + type);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) => value = Clamped(defaultValue);

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                var clamped = Clamped(value);
                if (Equals(this.value, clamped)) return;
                this.value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        private T Clamped(T v) => Description.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v);
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Values read from the file that no bound entry has claimed.</summary>
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigEntryBase this[ConfigDefinition key] => entries[key];
        public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);
        public IEnumerable<ConfigEntryBase> Entries => entries.Values;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// This stub binds any type T and fails only later, when text is parsed. BepInEx throws
        /// ArgumentException at Bind when it has no converter for the type.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries[definition] = entry;
            if (OrphanedEntries.TryGetValue(definition, out var text))
            {
                entry.SetSerializedValue(text);
                OrphanedEntries.Remove(definition);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("#") || line.Length == 0) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                var split = line.Split(new[] { '=' }, 2);
                if (split.Length != 2) continue;
                var definition = new ConfigDefinition(section, split[0].Trim());
                if (entries.TryGetValue(definition, out var entry)) entry.SetSerializedValue(split[1]);
                else OrphanedEntries[definition] = split[1].Trim();
            }
        }

        /// <summary>
        /// Each setting is written as its description and "key = value" alone. BepInEx also writes
        /// a header and each setting's type, default value and acceptable values.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            var all = entries.Values.Select(e => (e.Definition, Value: e.GetSerializedValue(), e.Description.Description))
                .Concat(OrphanedEntries.Select(o => (Definition: o.Key, o.Value, Description: (string)null)));
            foreach (var group in all.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (var e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description))
                        text.Append("## ").AppendLine(e.Description.Replace("\n", "\n## "));
                    text.Append(e.Definition.Key).Append(" = ").AppendLine(e.Value).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged()
        {
            if (SaveOnConfigSet) Save();
        }
    }
}
