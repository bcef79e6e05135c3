// Stand-in for BepInEx: plug-in attributes, the chainloader that loads plug-ins onto one manager
// object, log sources that print as BepInEx's console does, and an in-memory config file.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// The GUID and flags are dropped in this stub, unlike BepInEx, which keeps them on the
        /// attribute for the chainloader to check.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
        protected Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        /// <summary>
        /// Loads the named plug-in assemblies in the order given, as BepInEx loads its plugins
        /// folder: each plug-in is listed, then added to the manager object, which runs its Awake.
        /// Dependencies are not checked here.
        /// </summary>
        public static void Start(params string[] assemblyNames)
        {
            ManagerObject = ManagerObject ?? new GameObject("BepInEx_Manager");
            foreach (string assemblyName in assemblyNames)
            {
                foreach (Type type in Assembly.Load(assemblyName).GetTypes())
                {
                    var metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata != null && typeof(BaseUnityPlugin).IsAssignableFrom(type))
                    {
                        var info = new PluginInfo { Metadata = metadata };
                        PluginInfos[metadata.GUID] = info;
                        info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                    }
                }
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{_sourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// This stub's Value is a plain property, while in BepInEx setting it also raises
        /// SettingChanged.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>Kept in memory; binding a key again returns the entry already bound.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        /// <summary>
        /// The description is ignored here, whereas BepInEx keeps it with the entry and writes it
        /// into the config file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string path = section + "." + key;
            if (!_entries.TryGetValue(path, out object entry))
            {
                _entries[path] = entry = new ConfigEntry<T> { Value = defaultValue };
            }

            return (ConfigEntry<T>)entry;
        }
    }
}
