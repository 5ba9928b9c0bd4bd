/*
 * Binds a setting and registers it with ServerSync, as a synchronized entry or as the entry that
 * decides whether the server's values are enforced.
 */
using BepInEx.Configuration;
using ServerSync;

namespace ZIM;

internal static class ServerSyncWrapper
{
    internal static ConfigEntry<T> BindSynced<T>(ConfigFile config, ConfigSync sync, string section, string key, T value, ConfigDescription description)
    {
        var entry = config.Bind(section, key, value, description);
        sync.AddConfigEntry(entry).SynchronizedConfig = true;
        return entry;
    }

    internal static ConfigEntry<T> BindSynced<T>(ConfigFile config, ConfigSync sync, string section, string key, T value, string description) =>
        BindSynced(config, sync, section, key, value, new ConfigDescription(description));

    internal static ConfigEntry<T> BindSyncLocker<T>(ConfigFile config, ConfigSync sync, string section, string key, T value, string description)
    {
        var entry = config.Bind(section, key, value, description);
        sync.AddLockingConfigEntry(entry);
        return entry;
    }
}
