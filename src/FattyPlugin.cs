/*
 * Starts the add-on. On load it publishes the instance and log, initializes compatibility,
 * configuration and food categories, optionally queues a food-data rebuild, and only then applies
 * every Harmony patch, so patched code never runs before that setup. Each frame it advances the
 * drunk blur and draws the feast overview, each inside its own try so an exception is logged
 * instead of escaping into the game loop.
 */
using System;
using BepInEx;
using UnityEngine;
using HarmonyLib;
using Fatty.Configuration;
using Fatty.Patches;
using Fatty.Synergies;
using Fatty.Compat;

namespace Fatty
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class FattyPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "weldevex.fatty";
        public const string PluginName = "Fatty";
        public const string PluginVersion = "1.3.1";

        public static FattyPlugin Instance { get; private set; }
        public BepInEx.Logging.ManualLogSource Log { get; private set; }

        private readonly Harmony _harmony = new Harmony(PluginGUID);
        /// <summary>
        /// Set on the first blur failure so Update skips DrunkVision.Tick for the rest of the
        /// session; the GUI draw has no such latch and is retried every frame.
        /// </summary>
        private bool _drunkVisionFailed;

        private void Awake()
        {
            Instance = this;
            Log = base.Logger;

            FoodDurationMultiplierCompat.Initialize();

            ConfigManager.Init(Config);
            CategoryManager.Init();

            if (ConfigManager.rebuildFoodData.Value)
            {
                CategoryManager.RequestRebuild();
            }

            _harmony.PatchAll();
            Log.LogInfo($"Fatty v{PluginVersion} loaded successfully! Time to get fat.");
        }

        private void Update()
        {
            if (_drunkVisionFailed) return;
            try { DrunkVision.Tick(Time.deltaTime); }
            catch (Exception ex)
            {
                _drunkVisionFailed = true;
                Log.LogError($"Fatty Mod: Feature Lost - Drunk Motion Blur. Reason: {ex}");
                // Hands the camera profile back; an error here is swallowed because the feature is
                // already abandoned.
                try { DrunkVision.Shutdown(); } catch { }
            }
        }

        private void OnDestroy()
        {
            // Restores the captured motion-blur settings if the blur is still overriding them when
            // the plugin goes away.
            DrunkVision.Shutdown();
        }

        private void OnGUI()
        {
            try { FeastLedgerGui.Draw(); }
            catch (Exception ex)
            {
                Log.LogError($"Fatty Mod: Feature Lost - Feast Ledger GUI. Reason: {ex}");
            }
        }
    }
}
