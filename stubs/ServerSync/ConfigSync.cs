/*
 * Stand-in for ServerSync's ConfigSync: it records which config entries a mod synchronizes and
 * which one locks them. With no server here, local values stay in force. Not ServerSync.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class OwnConfigEntryBase
    {
        public ConfigEntryBase BaseConfig { get; internal set; }
        public bool SynchronizedConfig { get; set; } = true;
    }

    public class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        public ConfigEntry<T> SourceConfig => (ConfigEntry<T>)BaseConfig;
    }

    public class ConfigSync
    {
        private readonly List<OwnConfigEntryBase> entries = new List<OwnConfigEntryBase>();

        public ConfigSync(string name) => Name = name;

        public string Name { get; }
        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }

        /// <summary>The entries registered for synchronizing, the locking one included.</summary>
        public IEnumerable<OwnConfigEntryBase> SyncedEntries => entries;

        public OwnConfigEntryBase LockingEntry { get; private set; }

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            var synced = new SyncedConfigEntry<T> { BaseConfig = configEntry };
            entries.Add(synced);
            return synced;
        }

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig)
        {
            var synced = AddConfigEntry(lockingConfig);
            LockingEntry = synced;
            return synced;
        }
    }
}
