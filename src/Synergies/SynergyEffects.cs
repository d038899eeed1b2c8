/*
 * Creates the mod's custom status effects and keeps them in step with the player's eaten foods. A
 * Harmony postfix on ObjectDB.Awake has SynergyEffects, DrinkBuffs and the milestone perks build
 * their SE_Stats objects once. On every call they reapply values from the current config and add
 * any effect the database does not already hold. DrinkBuffs.Evaluate then uses the food list to
 * grant a buff per drink category held plus the Drunk effect, and publishes each active effect's
 * remaining time from the matching food timers. Effects are always matched by name hash, so
 * nothing is granted until the first registration has built them.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using System;
using Fatty.Configuration;
using Fatty.Patches;

namespace Fatty.Synergies
{
    /// <summary>
    /// Builds and registers the four meal-synergy effects the same way DrinkBuffs does, and exposes
    /// their name hashes for matching.
    /// </summary>
    public static class SynergyEffects
    {
        private static bool _built;
        private static SE_Stats _balanced, _sugar, _fisher, _lumber;

        public static int BalancedDietHash { get; private set; }
        public static int SugarRushHash { get; private set; }
        public static int FishermanHash { get; private set; }
        public static int LumberjackHash { get; private set; }

        // Called from the ObjectDB.Awake postfix.
        public static void Register(ObjectDB odb)
        {
            if (odb == null || odb.m_StatusEffects == null) return;

            if (!_built)
                BuildEffects();

            // Always refresh values from current config (config may have been reloaded).
            ApplyConfigValues();

            AddIfMissing(odb, _balanced);
            AddIfMissing(odb, _sugar);
            AddIfMissing(odb, _fisher);
            AddIfMissing(odb, _lumber);
        }

        private static void AddIfMissing(ObjectDB odb, StatusEffect se)
        {
            if (se == null) return;
            if (odb.GetStatusEffect(se.NameHash()) == null)
                odb.m_StatusEffects.Add(se);
        }

        private static SE_Stats CreateBase(string internalName, string displayName, string tooltip)
        {
            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = internalName;
            se.m_name = displayName;
            se.m_tooltip = tooltip;
            se.m_startMessage = displayName;
            se.m_startMessageType = MessageHud.MessageType.TopLeft;
            se.m_ttl = 0f;

            // Defaults; ApplyConfigValues() will override.
            se.m_healthRegenMultiplier = 1.0f;
            se.m_staminaRegenMultiplier = 1.0f;
            se.m_eitrRegenMultiplier = 1.0f;
            se.m_damageModifier = 1.0f;
            return se;
        }

        private static void BuildEffects()
        {
            _balanced = CreateBase("SE_Fatty_BalancedDiet", "Balanced Diet",
                "A well-rounded meal.\nHealth & Stamina regeneration greatly increased.");
            _balanced.m_icon = SynergyIcons.Resolve("BalancedDiet", SynergyIcons.BalancedDiet);
            BalancedDietHash = _balanced.NameHash();

            _sugar = CreateBase("SE_Fatty_SugarRush", "Sugar Rush",
                "Buzzing with energy!\nMovement speed greatly increased.");
            _sugar.m_icon = SynergyIcons.Resolve("SugarRush", SynergyIcons.SugarRush);
            SugarRushHash = _sugar.NameHash();

            _fisher = CreateBase("SE_Fatty_Fisherman", "Fisherman's Friend",
                "One with the water.\nImproved swim speed and reduced swim stamina use.");
            _fisher.m_swimSpeedModifier = 0.10f;
            _fisher.m_icon = SynergyIcons.Resolve("Fisherman", SynergyIcons.Fisherman);
            FishermanHash = _fisher.NameHash();

            _lumber = CreateBase("SE_Fatty_Lumberjack", "Lumberjack's Feast",
                "Fed and ready to fell forests.\nBonus carry weight and woodcutting damage.");
            // This limits the damage modifier set in ApplyConfigValues to woodcutting attacks.
            _lumber.m_modifyAttackSkill = Skills.SkillType.WoodCutting;
            _lumber.m_icon = SynergyIcons.Resolve("Lumberjack", SynergyIcons.Lumberjack);
            LumberjackHash = _lumber.NameHash();

            _built = true;
        }

        private static void ApplyConfigValues()
        {
            if (_balanced != null)
            {
                float v = Configuration.ConfigManager.balancedDietRegen.Value;
                // One config value sets both regeneration multipliers; for example, 1.5 raises
                // health and stamina regeneration by half.
                _balanced.m_healthRegenMultiplier = v;
                _balanced.m_staminaRegenMultiplier = v;
            }
            if (_sugar != null)
            {
                // The config is a total multiplier and is stored as the increase over 1; for
                // example, 1.2 becomes 0.2, and anything below 1 becomes 0.
                _sugar.m_speedModifier = Mathf.Max(0f, Configuration.ConfigManager.sugarRushSpeedBonus.Value - 1f);
            }
            if (_fisher != null)
            {
                // The value is clamped to 0..1 and negated; for example, 0.25 gives -0.25 swim
                // stamina use.
                _fisher.m_swimStaminaUseModifier = -Mathf.Clamp01(Configuration.ConfigManager.fishermanSwimStaminaReduction.Value);
            }
            if (_lumber != null)
            {
                _lumber.m_addMaxCarryWeight = Configuration.ConfigManager.lumberjackCarryWeight.Value;
                // The config is a fraction added to 1; for example, 0.5 gives 1.5 woodcutting
                // damage.
                _lumber.m_damageModifier = 1.0f + Configuration.ConfigManager.lumberjackWoodcuttingDamage.Value;
            }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    public static class ObjectDB_Awake_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ObjectDB __instance)
        {
            // One try block covers all three calls, so an exception in an earlier registration
            // skips the ones after it.
            try
            {
                SynergyEffects.Register(__instance);
                DrinkBuffs.Register(__instance);
                Progression.MilestonePerks.Register(__instance);
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Synergy Registration (ObjectDB.Awake). Reason: {ex}");
            }
        }
    }
}
