/*
 * Builds and drives the drink status effects: one SE_Stats per drink category plus Drunk. Build
 * creates them once, and each Register call pushes the current config into those same instances
 * and adds any that the ObjectDB lacks. Evaluate runs per tick with the player's food slots,
 * collects which categories are present and how many Tasty Mead slots there are, and switches each
 * effect on or off with a remaining-time value through SynergyManager. Evaluate depends on
 * Register having built the effects: before that the category table is empty and DrunkHash is
 * zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fatty.Configuration;
using Fatty.Patches;

namespace Fatty.Synergies
{
    /// <summary>
    /// Drink-category synergies: each drink category (Eitr/Meat/Sweet/Fish)
    /// grants its own status effect while that drink is in a food slot.
    /// "Drunk" applies once enough Tasty Mead stacks have been consumed.
    /// </summary>
    public static class DrinkBuffs
    {
        /// <summary>
        /// Compared by exact, case-sensitive equality against resolved prefab names; both the mead
        /// count and the Drunk duration key on it.
        /// </summary>
        public const string TastyMeadPrefab = "MeadTasty";

        /// <summary>
        /// Instances are created once and reused, so a config change edits these objects instead of
        /// making new ones.
        /// </summary>
        private static readonly Dictionary<string, SE_Stats> _byCategory
            = new Dictionary<string, SE_Stats>();

        // StatusEffect.NameHash per category, cached at build.
        private static readonly Dictionary<string, int> _hashByCategory
            = new Dictionary<string, int>();

        /// <summary>
        /// Guards Build so repeated Register calls never create a second set of effects.
        /// </summary>
        private static bool _built;
        /// <summary>
        /// Kept out of the category tables, so Drunk is never switched on by category presence and
        /// never grants the drink max-health bonus.
        /// </summary>
        private static SE_Stats _drunk;

        /// <summary>Stable name-hash of the Drunk effect.</summary>
        public static int DrunkHash { get; private set; }

        /// <summary>Every status hash owned by the drink effects.</summary>
        public static IEnumerable<int> AllHashes
        {
            get
            {
                // Yields the four category hashes, then Drunk's hash; Drunk is left out only
                // before Build, while its hash is still zero.
                foreach (int hash in _hashByCategory.Values) yield return hash;
                if (DrunkHash != 0) yield return DrunkHash;
            }
        }

        public static void Register(ObjectDB odb)
        {
            // Returns before Build, so a missing ObjectDB or effect list creates nothing.
            if (odb == null || odb.m_StatusEffects == null) return;

            if (!_built) Build();

            // Run on every Register, so edited config values reach the already-registered
            // instances without rebuilding them.
            ApplyConfigValues();

            foreach (SE_Stats se in _byCategory.Values)
                AddIfMissing(odb, se);
            AddIfMissing(odb, _drunk);
        }

        /// <summary>Add-once registration; a missing or destroyed effect is skipped.</summary>
        private static void AddIfMissing(ObjectDB odb, StatusEffect se)
        {
            if (se == null) return;
            // Looking up by name hash means a second Register on the same ObjectDB adds no
            // duplicates.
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
            // Created with no time-to-live of its own; Evaluate passes a remaining-time value to
            // SynergyManager.ApplyTimedEffect for each effect.
            se.m_ttl = 0f;

            // A multiplier of 1 is neutral, so an effect whose regen is never set from config,
            // such as Warrior's Draught, leaves regeneration unchanged.
            se.m_healthRegenMultiplier  = 1f;
            se.m_staminaRegenMultiplier = 1f;
            se.m_eitrRegenMultiplier    = 1f;

            // Neutral defaults; ApplyConfigValues sets the real numbers each load.
            se.m_damageModifier = 1f;
            return se;
        }

        private static void Build()
        {
            // Eitr - eitr regeneration and magic skills.
            var arcane = CreateBase("SE_Fatty_ArcaneDraught", "Arcane Draught",
                "The old magic runs in you.\nEitr regeneration and magic skills improved.");
            arcane.m_icon = SynergyIcons.Resolve("ArcaneDraught", SynergyIcons.ArcaneDraught);
            Add("Eitr", arcane);

            // Meat - sword and axe skills.
            var warrior = CreateBase("SE_Fatty_WarriorsDraught", "Warrior's Draught",
                "Fed for the fight.\nSword and axe skill improved.");
            warrior.m_icon = SynergyIcons.Resolve("WarriorsDraught", SynergyIcons.WarriorsDraught);
            Add("Meat", warrior);

            // Sweet - stamina regeneration, running and jumping.
            var revelers = CreateBase("SE_Fatty_RevelersDraught", "Reveler's Draught",
                "The feast is on.\nStamina regeneration, running and jumping improved.");
            revelers.m_icon = SynergyIcons.Resolve("RevelersDraught", SynergyIcons.RevelersDraught);
            Add("Sweet", revelers);

            // Fish - swimming and fishing.
            var seafarers = CreateBase("SE_Fatty_SeafarersDraught", "Seafarer's Draught",
                "Salt in your blood.\nSwimming and fishing improved.");
            // Fixed at build time and not refreshed from config like the other values.
            seafarers.m_swimSpeedModifier = 0.1f;
            seafarers.m_icon = SynergyIcons.Resolve("SeafarersDraught", SynergyIcons.SeafarersDraught);
            Add("Fish", seafarers);

            // Drunk.
            _drunk = CreateBase("SE_Fatty_Drunk", "Drunk",
                "Skal!\nHarder hitting and harder to stagger - but your guard is a rumour.");
            _drunk.m_icon = SynergyIcons.Resolve("Drunk", SynergyIcons.Drunk);

            // This is the only place DrunkHash is set, so it stays zero until the first Build;
            // AllHashes and DrunkVision test for that zero.
            DrunkHash = _drunk.NameHash();

            _built = true;
        }

        private static void Add(string category, SE_Stats se)
        {
            // Indexer assignment replaces an existing key instead of throwing.
            _byCategory[category] = se;
            _hashByCategory[category] = se.NameHash();
        }

        /// <summary>Push the current config into the existing SE_Stats instances.</summary>
        private static void ApplyConfigValues()
        {
            // One config value is the skill-level bonus for both skills of every category effect.
            float skillLevelBonus = ConfigManager.drinkBuffSkillLevels.Value;

            // Better magic: Eitr regen + the two caster skills.
            if (_byCategory.TryGetValue("Eitr", out SE_Stats arcane))
            {
                // The floor keeps the multiplier positive: zero or a negative config becomes 0.01
                // and nearly stops regeneration, while 1.5 passes through unchanged.
                arcane.m_eitrRegenMultiplier = Mathf.Max(0.01f, ConfigManager.drinkBuffEitrRegen.Value);
                arcane.m_skillLevel = Skills.SkillType.ElementalMagic;
                arcane.m_skillLevelModifier = skillLevelBonus;
                arcane.m_skillLevel2 = Skills.SkillType.BloodMagic;
                arcane.m_skillLevelModifier2 = skillLevelBonus;
            }

            // Better weapon handling: swords and axes.
            if (_byCategory.TryGetValue("Meat", out SE_Stats warrior))
            {
                warrior.m_skillLevel = Skills.SkillType.Swords;
                warrior.m_skillLevelModifier = skillLevelBonus;
                warrior.m_skillLevel2 = Skills.SkillType.Axes;
                warrior.m_skillLevelModifier2 = skillLevelBonus;
            }

            // Better movement: stamina regen + run + jump.
            if (_byCategory.TryGetValue("Sweet", out SE_Stats revelers))
            {
                revelers.m_staminaRegenMultiplier = Mathf.Max(0.01f, ConfigManager.drinkBuffStaminaRegen.Value);
                revelers.m_skillLevel = Skills.SkillType.Run;
                revelers.m_skillLevelModifier = skillLevelBonus;
                revelers.m_skillLevel2 = Skills.SkillType.Jump;
                revelers.m_skillLevelModifier2 = skillLevelBonus;
            }

            // Better fishing: swim (via the SE itself) + the Swim and Fishing skills.
            if (_byCategory.TryGetValue("Fish", out SE_Stats seafarers))
            {
                seafarers.m_skillLevel = Skills.SkillType.Swim;
                seafarers.m_skillLevelModifier = skillLevelBonus;
                seafarers.m_skillLevel2 = Skills.SkillType.Fishing;
                seafarers.m_skillLevelModifier2 = skillLevelBonus;
            }

            // Drunk: more damage and stagger resistance, but a blocking penalty.
            if (_drunk != null)
            {
                // The damage bonus applies to every attack skill.
                _drunk.m_modifyAttackSkill = Skills.SkillType.All;
                // A bonus of 0.25 gives a modifier of 1.25; a negative config is floored to 0 and
                // gives 1, meaning no bonus.
                _drunk.m_damageModifier = 1f + Mathf.Max(0f, ConfigManager.drunkDamageBonus.Value);
                // Clamped to 0..1 and negated: 0.3 gives -0.3, and 1.7 gives -1.
                _drunk.m_staggerModifier = -Mathf.Clamp01(ConfigManager.drunkStaggerResist.Value);
                _drunk.m_skillLevel = Skills.SkillType.Blocking;
                // The absolute value means 10 and -10 in config both become a 10-level Blocking
                // penalty.
                _drunk.m_skillLevelModifier = -Mathf.Abs(ConfigManager.drunkBlockingPenalty.Value);
                _drunk.m_skillLevel2 = Skills.SkillType.Blocking;
                // The second slot also targets Blocking but with zero, so it adds nothing on top
                // of the first.
                _drunk.m_skillLevelModifier2 = 0f; // no second penalty
                // Extra stamina per block while drunk.
                _drunk.m_blockStaminaUseModifier = Mathf.Max(0f, ConfigManager.drunkBlockStaminaPenalty.Value);
            }
        }

        /// <summary>
        /// Sync active drink-category effects + Drunk with the player's eaten
        /// foods this tick. Counts drinks among the Player.Food entries
        /// (each food is its own slot, so no per-prefab dedupe).
        /// </summary>
        public static void Evaluate(Player player, SEMan seman, List<Player.Food> foods)
        {
            // With no SEMan nothing is switched, so effects already on are not removed either.
            if (seman == null) return;

            bool enableDrinkBuffs = ConfigManager.enableDrinkBuffs.Value;

            // Reuse a single HashSet so a per-tick Evaluate doesn't allocate.
            // Cleared then re-filled below.
            _activeCategories.Clear();

            int mead = 0;
            // With drink buffs off or no foods, the mead count stays 0 and the set stays empty, so
            // every effect below is passed as inactive and any already on is switched off.
            if (enableDrinkBuffs && foods != null)
            {
                foreach (Player.Food food in foods)
                {
                    if (food == null || food.m_item == null) continue;
                    string prefab = PlayerPatches.ResolvePrefabName(food);
                    if (!CategoryManager.IsDrinkPrefab(prefab)) continue;

                    // Counted per slot, so two slots of Tasty Mead count as two.
                    if (prefab == TastyMeadPrefab) mead++;

                    string category = CategoryManager.GetCategoryForPrefab(prefab);
                    // A drink whose category has no effect here is ignored.
                    if (_hashByCategory.ContainsKey(category))
                        _activeCategories.Add(category);
                }
            }

            // Remaining-time sync for the four category effects: active while
            // a drink of that category is in a slot, bounded by its remaining time.
            foreach (KeyValuePair<string, int> pair in _hashByCategory)
            {
                string cat = pair.Key;
                bool active = enableDrinkBuffs && _activeCategories.Contains(cat);
                // Passes rank 1 over this category's drink slots, so the duration follows the
                // drink of that category with the most time left.
                float duration = active
                    ? SynergyManager.NthLargestRemaining(foods, prefab =>
                        CategoryManager.IsDrinkPrefab(prefab) &&
                        CategoryManager.GetCategoryForPrefab(prefab) == cat, 1)
                    : 0f;
                SynergyManager.ApplyTimedEffect(seman, pair.Value, active, duration);
            }

            // Drunk: enough Tasty Mead stacks, with the requirement clamped to
            // the maximum food stacks.
            int stacksRequired = Mathf.Clamp(
                ConfigManager.drunkStacksRequired.Value,
                1,
                Mathf.Max(1, ConfigManager.maxFoodStacks.Value));

            bool drunkWanted = enableDrinkBuffs && ConfigManager.enableDrunk.Value && mead >= stacksRequired;
            // Rank stacksRequired is passed over the mead slots: with meads at 300, 200 and 100
            // seconds left and 2 required, the value asked for is the second largest, 200, which
            // is the time until fewer than two remain.
            float drunkDuration = drunkWanted
                ? SynergyManager.NthLargestRemaining(foods, prefab => prefab == TastyMeadPrefab, stacksRequired)
                : 0f;
            SynergyManager.ApplyTimedEffect(seman, DrunkHash, drunkWanted, drunkDuration);
        }

        /// <summary>Flat max-health bonus for a drink of a known category, scaled by the stack multiplier.</summary>
        public static float GetMaxHealthBonus(string prefabName, float stackMultiplier)
        {
            // Zero unless drink buffs are on, the prefab is a drink and its category has an
            // effect; a config of 10 with a stack multiplier of 1.5 gives 15.
            if (!ConfigManager.enableDrinkBuffs.Value) return 0f;
            if (!CategoryManager.IsDrinkPrefab(prefabName)) return 0f;
            string cat = CategoryManager.GetCategoryForPrefab(prefabName);
            if (!_hashByCategory.ContainsKey(cat)) return 0f;
            return ConfigManager.drinkBuffMaxHealth.Value * stackMultiplier;
        }

        // Reused across every Evaluate call; cleared before each fill.
        private static readonly HashSet<string> _activeCategories = new HashSet<string>();
    }
}
