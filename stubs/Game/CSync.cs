// Stand-in for the config-sync library (CSync), which can't be had here. There is no network:
// every run is the host, so a synced entry reads its own config entry, and registering a config
// only records it.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using CSync.Lib;

namespace CSync.Lib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncedEntryField : Attribute { }

    public class SyncedEntry<T>
    {
        public SyncedEntry(ConfigEntry<T> entry) { Entry = entry; }

        public ConfigEntry<T> Entry { get; }
        public T Value => Entry.Value;
    }

    public abstract class SyncedConfig2<T> where T : SyncedConfig2<T>
    {
        protected SyncedConfig2(string guid) { GUID = guid; }

        public string GUID { get; }
    }

    public static class ConfigManager
    {
        /// <summary>The registered configs by GUID.</summary>
        public static Dictionary<string, object> Registered { get; } = new Dictionary<string, object>();

        public static void Register<T>(T config) where T : SyncedConfig2<T> => Registered[config.GUID] = config;
    }
}

namespace CSync.Extensions
{
    public static class SyncedBindingExtensions
    {
        public static SyncedEntry<T> BindSyncedEntry<T>(this ConfigFile configFile, string section, string key, T defaultValue, string description)
            => new SyncedEntry<T>(configFile.Bind(section, key, defaultValue, description));

        public static SyncedEntry<T> BindSyncedEntry<T>(this ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            => new SyncedEntry<T>(configFile.Bind(section, key, defaultValue, description));
    }
}
