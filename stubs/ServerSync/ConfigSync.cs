/*
 * Stand-in for ServerSync's ConfigSync. No server pushes values in this stand-in: it only keeps
 * what is registered (the locking entry and the synced entries) so that the host can list them,
 * and every ConfigSync made is kept in ConfigSync.ConfigSyncs.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        /// <summary>Every ConfigSync created in this process (for the host to list).</summary>
        public static List<ConfigSync> ConfigSyncs { get; } = new List<ConfigSync>();

        public ConfigSync(string name)
        {
            Name = name;
            ConfigSyncs.Add(this);
        }

        public string Name { get; }
        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }

        /// <summary>The entry that switches the server's lock on and off.</summary>
        public ConfigEntryBase LockingConfigEntry { get; private set; }

        /// <summary>The synced entries, in registration order.</summary>
        public List<ConfigEntryBase> Entries { get; } = new List<ConfigEntryBase>();

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig)
        {
            LockingConfigEntry = lockingConfig;
            return new SyncedConfigEntry<T>(lockingConfig);
        }

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            if (!Entries.Contains(configEntry))
            {
                Entries.Add(configEntry);
            }

            return new SyncedConfigEntry<T>(configEntry);
        }
    }

    public class SyncedConfigEntry<T>
    {
        public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
        {
            SourceConfig = sourceConfig;
        }

        public ConfigEntry<T> SourceConfig { get; }

        public bool SynchronizedConfig { get; set; } = true;

        public T Value
        {
            get => SourceConfig.Value;
            set => SourceConfig.Value = value;
        }
    }
}
