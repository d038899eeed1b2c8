/*
 * Creates the mod's custom status effects and keeps them in step with the player's eaten foods. A
 * Harmony postfix on ObjectDB.Awake has SynergyEffects, DrinkBuffs and the milestone perks build
 * their SE_Stats objects once. On every call they reapply values from the current config and add
 * any effect the database does not already hold. DrinkBuffs.Evaluate then uses the food list to
 * grant at most one category drink buff plus the Drunk effect, and publishes each active effect's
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
    /// Keeps one shared SE_Stats per drink category plus a separate Drunk effect; the objects are
    /// built once and reused by every ObjectDB, and only their values are refreshed.
    /// </summary>
    public static class DrinkBuffs
    {
        public const string TastyMeadPrefab = "MeadTasty";

        private static readonly Dictionary<string, SE_Stats> _byCategory = new Dictionary<string, SE_Stats>();
        /// <summary>
        /// Filled together with _byCategory by Add under the same keys; Evaluate, GetMaxHealthBonus
        /// and AllHashes read only this map.
        /// </summary>
        private static readonly Dictionary<string, int> _hashByCategory = new Dictionary<string, int>();
        private static bool _built;

        private static SE_Stats _drunk;

        public static int DrunkHash { get; private set; }

        /// <summary>
        /// Yields the category hashes and then the Drunk hash; before the first Register it yields
        /// nothing, because DrunkHash is still 0.
        /// </summary>
        public static IEnumerable<int> AllHashes
        {
            get
            {
                foreach (var kv in _hashByCategory)
                    yield return kv.Value;
                if (DrunkHash != 0)
                    yield return DrunkHash;
            }
        }

        public static void Register(ObjectDB odb)
        {
            if (odb == null || odb.m_StatusEffects == null) return;

            if (!_built)
                Build();

            // This runs on every Register, so config changes take effect at the next
            // ObjectDB.Awake, and because the objects are shared, effects already in a database
            // change too.
            ApplyConfigValues();

            foreach (var kv in _byCategory)
                AddIfMissing(odb, kv.Value);
            AddIfMissing(odb, _drunk);
        }

        private static void AddIfMissing(ObjectDB odb, StatusEffect se)
        {
            if (se == null) return;
            // The lookup by name hash stops the same effect from being added twice when Awake runs
            // again.
            if (odb.GetStatusEffect(se.NameHash()) == null)
                odb.m_StatusEffects.Add(se);
        }

        /// <summary>
        /// Every multiplier starts at 1.0, so any stat that ApplyConfigValues leaves alone has no
        /// effect.
        /// </summary>
        private static SE_Stats CreateBase(string internalName, string displayName, string tooltip)
        {
            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = internalName;
            se.m_name = displayName;
            se.m_tooltip = tooltip;
            se.m_startMessage = displayName;
            se.m_startMessageType = MessageHud.MessageType.TopLeft;
            se.m_ttl = 0f;
            se.m_healthRegenMultiplier = 1.0f;
            se.m_staminaRegenMultiplier = 1.0f;
            se.m_eitrRegenMultiplier = 1.0f;
            se.m_damageModifier = 1.0f;
            return se;
        }

        private static void Build()
        {
            // Eitr -> Arcane Draught
            {
                var se = CreateBase("SE_Fatty_ArcaneDraught", "Arcane Draught", "The old magic runs in you.\nEitr regeneration and magic skills improved.");
                se.m_icon = SynergyIcons.Resolve("ArcaneDraught", SynergyIcons.ArcaneDraught);
                Add("Eitr", se);
            }
            // Meat -> Warrior's Draught
            {
                var se = CreateBase("SE_Fatty_WarriorsDraught", "Warrior's Draught", "Fed for the fight.\nSword and axe skill improved.");
                se.m_icon = SynergyIcons.Resolve("WarriorsDraught", SynergyIcons.WarriorsDraught);
                Add("Meat", se);
            }
            // Sweet -> Reveler's Draught
            {
                var se = CreateBase("SE_Fatty_RevelersDraught", "Reveler's Draught", "The feast is on.\nStamina regeneration, running and jumping improved.");
                se.m_icon = SynergyIcons.Resolve("RevelersDraught", SynergyIcons.RevelersDraught);
                Add("Sweet", se);
            }
            // Fish -> Seafarer's Draught
            {
                var se = CreateBase("SE_Fatty_SeafarersDraught", "Seafarer's Draught", "Salt in your blood.\nSwimming and fishing improved.");
                // Swim speed is fixed here, unlike the configurable values set in
                // ApplyConfigValues.
                se.m_swimSpeedModifier = 0.10f;
                se.m_icon = SynergyIcons.Resolve("SeafarersDraught", SynergyIcons.SeafarersDraught);
                Add("Fish", se);
            }

            // Tasty Mead debuff: a single, separate effect. Never in _byCategory.
            _drunk = CreateBase("SE_Fatty_Drunk", "Drunk", "Skal!\nHarder hitting and harder to stagger - but your guard is a rumour.");
            _drunk.m_icon = SynergyIcons.Resolve("Drunk", SynergyIcons.Drunk);
            // DrunkHash stays 0 until this point, and ApplyEffect treats a hash of 0 as "nothing
            // to apply".
            DrunkHash = _drunk.NameHash();

            _built = true;
        }

        private static void Add(string category, SE_Stats se)
        {
            // Assignment through the indexer means a repeated category replaces the earlier entry
            // instead of throwing.
            _byCategory[category] = se;
            _hashByCategory[category] = se.NameHash();
        }

        private static void ApplyConfigValues()
        {
            // A single configured bonus fills both skill slots of every category buff.
            float skillBonus = Configuration.ConfigManager.drinkBuffSkillLevels.Value;

            if (_byCategory.TryGetValue("Eitr", out var eitr))
            {
                // The floor keeps a zero or negative config from removing regeneration; for
                // example, -1 becomes 0.01.
                eitr.m_eitrRegenMultiplier = Mathf.Max(0.01f, Configuration.ConfigManager.drinkBuffEitrRegen.Value);
                eitr.m_skillLevel = Skills.SkillType.ElementalMagic;
                eitr.m_skillLevelModifier = skillBonus;
                eitr.m_skillLevel2 = Skills.SkillType.BloodMagic;
                eitr.m_skillLevelModifier2 = skillBonus;
            }
            if (_byCategory.TryGetValue("Meat", out var meat))
            {
                meat.m_skillLevel = Skills.SkillType.Swords;
                meat.m_skillLevelModifier = skillBonus;
                meat.m_skillLevel2 = Skills.SkillType.Axes;
                meat.m_skillLevelModifier2 = skillBonus;
            }
            if (_byCategory.TryGetValue("Sweet", out var sweet))
            {
                sweet.m_staminaRegenMultiplier = Mathf.Max(0.01f, Configuration.ConfigManager.drinkBuffStaminaRegen.Value);
                sweet.m_skillLevel = Skills.SkillType.Run;
                sweet.m_skillLevelModifier = skillBonus;
                sweet.m_skillLevel2 = Skills.SkillType.Jump;
                sweet.m_skillLevelModifier2 = skillBonus;
            }
            if (_byCategory.TryGetValue("Fish", out var fish))
            {
                fish.m_skillLevel = Skills.SkillType.Swim;
                fish.m_skillLevelModifier = skillBonus;
                fish.m_skillLevel2 = Skills.SkillType.Fishing;
                fish.m_skillLevelModifier2 = skillBonus;
            }
            if (_drunk != null)
            {
                // Setting the attack skill to All makes the damage modifier below apply to every
                // attack.
                _drunk.m_modifyAttackSkill = Skills.SkillType.All;
                // For example, a bonus of 0.25 gives 1.25, and a negative bonus gives 1.0.
                _drunk.m_damageModifier = 1f + Mathf.Max(0f, Configuration.ConfigManager.drunkDamageBonus.Value);
                // The value is clamped to 0..1 and negated; for example, 0.3 gives -0.3 and 1.5
                // gives -1.
                _drunk.m_staggerModifier = -Mathf.Clamp01(Configuration.ConfigManager.drunkStaggerResist.Value);
                _drunk.m_skillLevel = Skills.SkillType.Blocking;
                // Abs makes the penalty always lower Blocking, so 10 and -10 both give -10.
                _drunk.m_skillLevelModifier = -Mathf.Abs(Configuration.ConfigManager.drunkBlockingPenalty.Value);
                _drunk.m_skillLevel2 = Skills.SkillType.Blocking;
                // The second slot also names Blocking but with 0, so it adds nothing on top of the
                // first.
                _drunk.m_skillLevelModifier2 = 0f;
                _drunk.m_blockStaminaUseModifier = Mathf.Max(0f, Configuration.ConfigManager.drunkBlockStaminaPenalty.Value);
            }
        }

        public static void Evaluate(Player player, SEMan seman, List<Player.Food> foods)
        {
            // A null seman returns before anything is removed; when buffs are disabled or foods is
            // null, the loop below still runs and removes every buff.
            if (seman == null) return;
            bool enabled = Configuration.ConfigManager.enableDrinkBuffs.Value;

            string winner = null;
            int tastyMeadCount = 0;
            if (enabled && foods != null)
            {
                foreach (var food in foods)
                {
                    if (food?.m_item == null) continue;
                    string prefab = PlayerPatches.ResolvePrefabName(food);

                    if (!Fatty.Configuration.CategoryManager.IsDrinkPrefab(prefab)) continue;

                    // Meads are counted across all foods, even after a winner has been chosen.
                    if (prefab == TastyMeadPrefab) tastyMeadCount++;
                    // The winner is the first drink in list order whose category has a buff;
                    // drinks in other categories are skipped, so for example [Mead of an unbuffed
                    // category, Fish drink, Eitr drink] gives Fish.
                    if (winner == null)
                    {
                        string category = Fatty.Configuration.CategoryManager.GetCategoryForPrefab(prefab);
                        if (_hashByCategory.ContainsKey(category))
                            winner = category;
                    }
                }
            }

            // Exactly one drink buff at a time (or none)
            foreach (var kv in _hashByCategory)
            {
                // When disabled, winner stays null, so every category buff is removed.
                bool qualified = enabled && kv.Key == winner;
                ApplyEffect(seman, kv.Value, qualified);
                if (qualified)
                {
                    // The winning drink's timer is what the buff shows.
                    string cat = kv.Key;
                    // With n = 1, the shown time is the largest remaining timer among drinks of
                    // the winning category.
                    float winnerRemaining = SynergyManager.NthLargestRemaining(foods,
                        prefab => CategoryManager.IsDrinkPrefab(prefab) && CategoryManager.GetCategoryForPrefab(prefab) == cat, 1);
                    SynergyManager.PublishRemaining(seman, kv.Value, winnerRemaining);
                }
            }

            // The required count is clamped to 1..max(1, maxFoodStacks), so it can always be
            // reached; for example, 5 with 3 stacks becomes 3, and 0 becomes 1.
            int required = Mathf.Clamp(ConfigManager.drunkStacksRequired.Value, 1,
                Mathf.Max(1, ConfigManager.maxFoodStacks.Value));
            bool drunk = enabled && ConfigManager.enableDrunk.Value && tastyMeadCount >= required;
            ApplyEffect(seman, DrunkHash, drunk);
            if (drunk)
            {
                // The required-th largest Tasty Mead timer.
                float meadRemaining = SynergyManager.NthLargestRemaining(foods,
                    prefab => prefab == TastyMeadPrefab, required);
                SynergyManager.PublishRemaining(seman, DrunkHash, meadRemaining);
            }
        }

        private static void ApplyEffect(SEMan seman, int nameHash, bool qualified)
        {
            // A hash of 0 means the effect has not been built yet, so there is nothing to add or
            // remove.
            if (nameHash == 0) return;
            bool hasEffect = seman.HaveStatusEffect(nameHash);
            // The effect is only added or removed when its state changes, so a buff that is
            // already active is not re-added on every evaluation.
            if (qualified && !hasEffect)
                seman.AddStatusEffect(nameHash, true, 0, 0f);
            else if (!qualified && hasEffect)
                seman.RemoveStatusEffect(nameHash, false);
        }

        /// <summary>
        /// Every drink in a buffed category gets this bonus whether or not it won; for example, a
        /// config of 10 with a multiplier of 2 returns 20.
        /// </summary>
        public static float GetMaxHealthBonus(string prefabName, float stackMultiplier)
        {
            if (!Configuration.ConfigManager.enableDrinkBuffs.Value)
                return 0f;

            if (!Fatty.Configuration.CategoryManager.IsDrinkPrefab(prefabName))
                return 0f;

            string category = Fatty.Configuration.CategoryManager.GetCategoryForPrefab(prefabName);
            // Drinks in categories without a buff, and all drinks before the first build, return
            // 0.
            if (!_hashByCategory.ContainsKey(category)) return 0f;

            return Configuration.ConfigManager.drinkBuffMaxHealth.Value * stackMultiplier;
        }
    }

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
