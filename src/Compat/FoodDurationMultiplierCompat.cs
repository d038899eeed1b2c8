using System;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace Fatty.Compat
{
    /// <summary>
    /// Detects the FoodDurationMultiplier mod (BepInEx GUID
    /// "examplemodder.FoodDurationMultiplier") and defers food durations and
    /// benefit multipliers to it when it is installed.
    ///
    /// The mod ships no reference DLL, so it is reached through plain
    /// reflection on its public static ConfigEntry fields. Every call degrades
    /// to Fatty's own values when the mod is missing.
    /// </summary>
    public static class FoodDurationMultiplierCompat
    {
        private const string PluginGuid = "examplemodder.FoodDurationMultiplier";

        /// <summary>The benefit categories read from the other mod.</summary>
        public enum Benefit
        {
            Health, Stamina, Eitr,
        }

        private static readonly string[] BenefitFields =
        {
            "_foodHealthBenefits", "_foodStaminaBenefits", "_foodEitrBenefits",
        };

        private static bool _initialized;
        private static bool _isInstalled;
        private static Type _pluginType;
        private static PropertyInfo _valueProperty;
        private static object _configEntry;
        private static bool _resolveFailed;

        private static readonly object[] _benefitEntries = new object[BenefitFields.Length];
        private static readonly PropertyInfo[] _benefitProperties = new PropertyInfo[BenefitFields.Length];
        private static readonly bool[] _benefitFailed = new bool[BenefitFields.Length];
        private static object _degradeEntry;
        private static PropertyInfo _degradeProperty;
        private static bool _degradeResolved;

        public static bool IsInstalled => _isInstalled;

        /// <summary>True after a resolution attempt failed (multiplier falls back to 1.0). Diagnostic use.</summary>
        public static bool ResolveFailed => _resolveFailed;

        public static void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            try
            {
                if (!PluginLookup.TryFind(PluginGuid, out var info)) return;
                if (info.Instance == null)
                {
                    FattyPlugin.Instance.Log.LogInfo("Found examplemodder.FoodDurationMultiplier but it has not initialized yet; using Fatty's own food duration multiplier.");
                    return;
                }

                _pluginType = info.Instance.GetType();
                _isInstalled = true;
                FattyPlugin.Instance.Log.LogInfo("Found examplemodder.FoodDurationMultiplier, deferring food duration to it.");
            }
            catch (Exception ex)
            {
                _isInstalled = false;
                _pluginType = null;
                FattyPlugin.Instance.Log.LogWarning("Could not initialize examplemodder.FoodDurationMultiplier compatibility: " + ex.Message + ". Using Fatty's own multiplier.");
            }
        }

        /// <summary>
        /// The other mod's duration multiplier as reported -- the raw configured
        /// value. 1.0 when it is absent or could not be read.
        /// </summary>
        public static float GetDurationMultiplier()
        {
            if (!_isInstalled || _resolveFailed) return 1f;
            try
            {
                if (_valueProperty == null)
                {
                    _configEntry = _pluginType.GetField("_durationMultiplier", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                    _valueProperty = _configEntry?.GetType().GetProperty("Value");
                    if (_valueProperty == null)
                    {
                        _resolveFailed = true;
                        FattyPlugin.Instance.Log.LogWarning("Could not read examplemodder.FoodDurationMultiplier._durationMultiplier; falling back to Fatty's own multiplier.");
                        return 1f;
                    }
                }

                return (float)_valueProperty.GetValue(_configEntry);
            }
            catch (Exception ex)
            {
                _resolveFailed = true;
                FattyPlugin.Instance.Log.LogWarning("Failed to read examplemodder.FoodDurationMultiplier._durationMultiplier: " + ex.Message);
                return 1f;
            }
        }

        /// <summary>
        /// The other mod's configured percentage for one benefit category, as a
        /// fraction: 100% -> 1.0, 80% -> 0.8. 1.0 when it is absent, the
        /// category could not be read, or its food-degrade mode is on.
        /// </summary>
        public static float GetBenefit(Benefit which)
        {
            if (!_isInstalled) return 1f;
            int i = (int)which;
            if (i < 0 || i >= BenefitFields.Length || _benefitFailed[i]) return 1f;
            try
            {
                // _enableDegrade is one flag shared by all benefit categories.
                if (IsDegradeEnabled()) return 1f;
                if (_benefitProperties[i] == null)
                {
                    var field = _pluginType.GetField(BenefitFields[i], BindingFlags.Public | BindingFlags.Static);
                    _benefitEntries[i] = field?.GetValue(null);
                    _benefitProperties[i] = _benefitEntries[i]?.GetType().GetProperty("Value");
                    if (_benefitProperties[i] == null)
                    {
                        _benefitFailed[i] = true;
                        FattyPlugin.Instance.Log.LogWarning("Could not read examplemodder.FoodDurationMultiplier." + BenefitFields[i] + "; treating that benefit as 100%.");
                        return 1f;
                    }
                }

                float pct = (float)_benefitProperties[i].GetValue(_benefitEntries[i]);
                if (float.IsNaN(pct) || float.IsInfinity(pct) || pct < 0f) return 1f;
                return pct / 100f;
            }
            catch (Exception ex)
            {
                _benefitFailed[i] = true;
                FattyPlugin.Instance.Log.LogWarning("Failed to read examplemodder.FoodDurationMultiplier." + BenefitFields[i] + ": " + ex.Message);
                return 1f;
            }
        }

        private static bool IsDegradeEnabled()
        {
            if (!_degradeResolved)
            {
                _degradeResolved = true;
                _degradeEntry = _pluginType.GetField("_enableDegrade", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                _degradeProperty = _degradeEntry?.GetType().GetProperty("Value");
            }

            if (_degradeProperty == null) return false;
            var value = _degradeProperty.GetValue(_degradeEntry);
            return value != null && Convert.ToInt32(value) != 0;
        }
    }
}
