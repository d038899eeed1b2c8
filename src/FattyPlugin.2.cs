/*
 * Boots the mod and draws its overlay. Awake stores the plugin instance and logger, then runs
 * compatibility setup, configuration and category loading, and an optional category rebuild, and
 * only then applies every Harmony patch in the assembly. PluginLookup finds other loaded BepInEx
 * plugins by GUID, trying an exact match before a case-insensitive one. OnGUI draws the feast
 * overlay on each GUI event and logs any exception instead of letting it escape.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;
using BepInEx.Logging;
using Fatty.Configuration;
using Fatty.Compat;
using Fatty.Patches;

namespace Fatty
{
    public static class PluginLookup
    {
        public static bool TryFind(string guid, out PluginInfo info)
        {
            info = null;
            if (string.IsNullOrEmpty(guid)) return false;

            // An exact key whose value is null does not count as found, so the case-insensitive
            // scan below still runs.
            if (Chainloader.PluginInfos.TryGetValue(guid, out info) && info != null)
                return true;

            // Fallback: case-insensitive scan in case a mod's BepInPlugin GUID uses different casing.
            foreach (var kvp in Chainloader.PluginInfos)
            {
                // The first case-insensitive match decides the result; if its value is null the
                // method returns false without checking any further keys.
                if (string.Equals(kvp.Key, guid, StringComparison.OrdinalIgnoreCase))
                {
                    info = kvp.Value;
                    return info != null;
                }
            }

            info = null;
            return false;
        }

        public static bool IsLoaded(string guid)
        {
            return TryFind(guid, out _);
        }
    }

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class FattyPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "weldevex.fatty";
        public const string PluginName = "Fatty";
        public const string PluginVersion = "1.1.5";

        public static FattyPlugin Instance { get; private set; }
        public ManualLogSource Log { get; private set; }
        private readonly Harmony _harmony = new Harmony(PluginGUID);

        private void Awake()
        {
            // Instance and Log are set before anything else because patched code logs through
            // FattyPlugin.Instance.Log.
            Instance = this;
            Log = base.Logger;

            // Initialize compatibility layers *before* patching.
            FoodDurationMultiplierCompat.Initialize(); 

            // Initialize configuration
            ConfigManager.Init(base.Config);
            CategoryManager.Init();

            if (ConfigManager.rebuildFoodData.Value)
            {
                // This runs after CategoryManager.Init, so the request follows the initial
                // category load and happens only when the config flag is set.
                CategoryManager.RequestRebuild();
            }

            // Apply patches
            _harmony.PatchAll();
            Log.LogInfo($"{PluginName} v{PluginVersion} loaded successfully! Time to get fat.");
        }

        private void OnGUI()
        {
            try
            {
                // OnGUI can run several times per frame, so a persistent failure is logged on
                // every call, while the plugin itself keeps running.
                FeastLedgerGui.Draw();
            }
            catch (Exception ex)
            {
                 Log.LogError($"Fatty Mod: Feature Lost - Feast Ledger GUI. Reason: {ex}");
            }
        }
    }
}
