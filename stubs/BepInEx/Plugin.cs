/*
 * Stand-in for BepInEx's plug-in side: the BepInPlugin attribute, BaseUnityPlugin, PluginInfo,
 * Paths and the Chainloader's plug-in table. A plug-in's Logger and Config are built in its
 * constructor from its BepInPlugin attribute, so they are ready before Awake, as in BepInEx.
 * Host hooks (not BepInEx API): Paths.SetDataFolder and Chainloader.LoadPlugin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }

        /// <summary>Null until the loader's AddComponent (and so the plug-in's Awake) has returned.</summary>
        public BaseUnityPlugin Instance { get; set; }

        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");

        /// <summary>Host hook: points ConfigPath at DATAFOLDER/BepInEx/config and creates that folder.</summary>
        public static void SetDataFolder(string dataFolder)
        {
            ConfigPath = Path.Combine(Path.GetFullPath(dataFolder), "BepInEx", "config");
            Directory.CreateDirectory(ConfigPath);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Every plug-in the loader has started, keyed by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>The one GameObject all plug-ins live on, made on the first load.</summary>
        public static GameObject ManagerObject { get; set; }

        /// <summary>
        /// Host hook: loads a plug-in as the loader does. Its PluginInfo enters PluginInfos first
        /// (Instance still null), then AddComponent builds it and runs its Awake, then Instance is set.
        /// </summary>
        public static PluginInfo LoadPlugin(Type pluginType)
        {
            BepInPlugin metadata = pluginType.GetCustomAttribute<BepInPlugin>();
            var info = new PluginInfo { Metadata = metadata };
            PluginInfos[metadata.GUID] = info;
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
            }

            info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(pluginType);
            return info;
        }
    }
}
