/*
 * Turns per-category meal counts into stat bonuses on the player. Each eat goes through
 * RecordEaten, which bumps the category count in MilestoneStore, recomputes every bonus via Apply
 * and announces the tiers crossed by that one eat. Apply rebuilds base health, stamina and carry
 * weight from values captured before any bonus was added, so repeated calls never stack. Tier-2
 * rewards and the fish and produce effects are passed to MilestonePerks.Sync instead. Tier counts
 * come from configurable breakpoints: one set shared by the categories and one set for the total
 * of all meals.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using BepInEx;
using Fatty.Configuration;

namespace Fatty.Progression
{
    /// <summary>
    /// Food Milestones: per-player lifetime counts of foods eaten per category, turned into permanent bonuses:
    ///
    ///   - Meat    -> carry weight
    ///   - Sweet   -> max stamina
    ///   - Eitr    -> eitr
    ///   - Fish    -> swim speed
    ///   - Produce -> regen
    ///   - Fatness (all meals together) -> max health
    ///
    /// Tier 2 of Meat, Sweet, Eitr and Fatness grants a perk through <c>MilestonePerks</c> instead of a flat bonus.
    /// </summary>
    public static class FoodMilestones
    {
        /// <summary>
        /// These strings are the category keys looked up in the stored counts and matched in
        /// DescribeTierAward's switch; the "Fatness" literal used there is not a stored category.
        /// </summary>
        private const string CategoryMeat  = "Meat";
        private const string CategorySweet = "Sweet";
        private const string CategoryEitr  = "Eitr";
        private const string CategoryFish    = "Fish";
        private const string CategoryProduce = "Produce";

        /// <summary>
        /// Fallback bases used only until CaptureBase reads real ones from a player; all three are
        /// static and shared by every player.
        /// </summary>
        private static float _pristineBaseHp = 25f;
        private static float _pristineBaseStamina = 75f;
        private static float _pristineMaxCarryWeight = 300f;
        /// <summary>
        /// Once set, Apply never re-reads the bases; only the direct CaptureBase call in OnSpawned
        /// refreshes them.
        /// </summary>
        private static bool _capturedBase;

        /// <summary>Called once the local player exists. Captures the vanilla base stats, runs the one-time count
        /// rebuild and applies any persisted bonus.</summary>
        public static void OnSpawned(Player player)
        {
            if (player == null)
                return;
            // Runs before either Apply so the bases are read before this class adds bonuses to
            // those same fields.
            CaptureBase(player);
            TryRebuildCounts(player);
            Apply(player);
        }

        /// <summary>Rebuilds the stored counts from the lifetime log once, and only after a food scan has finished
        /// this session, then re-applies the bonuses.</summary>
        public static void TryRebuildCounts(Player player)
        {
            if (player == null)
                return;
            if (!Fatty.Scanners.FoodScanner.ScanComplete)
                return;   // try again next spawn rather than rebuild from an empty registry
            if (!MilestoneStore.NeedsRebuild(player))
                return;

            // After the rebuild replaces the stored counts, bonuses are recomputed from them at
            // once.
            MilestoneStore.RebuildFromLifetimeLog(player);
            Apply(player);
        }

        /// <summary>Counts one eaten food in its category, re-applies the bonuses and announces any newly reached tier.</summary>
        public static void RecordEaten(Player player, string category)
        {
            if (player == null)
                return;
            // Blank categories are still counted under "Unknown", so they raise the Fatness total
            // even when EarnsMilestones gives that category no tiers of its own.
            if (string.IsNullOrEmpty(category))
                category = "Unknown";

            var counts = MilestoneStore.Load(player);
            // Both the category count and the overall total are read before the increment so tier
            // numbers before and after this single eat can be compared.
            int before = MilestoneStore.Get(counts, category);
            int totalBefore = SumAll(counts);
            counts[category] = before + 1;
            // Counts are saved and applied even when milestones are disabled; the switch below
            // only suppresses announcements, so progress keeps accruing.
            MilestoneStore.Save(player, counts);
            Apply(player);

            if (!ConfigManager.enableMilestones.Value)
                return;

            if (MilestoneStore.EarnsMilestones(category))
            {
                int earnedBefore = TiersEarned(before);
                int earnedAfter  = TiersEarned(before + 1);
                // Example: with breakpoints 10/25/50, a count going from 9 to 10 moves from 0 to 1
                // tier and announces tier 1, while 10 to 11 stays at 1 and says nothing. If two
                // breakpoints are equal, one eat can jump two tiers and only the higher is
                // announced.
                if (earnedAfter > earnedBefore)
                    AnnounceCategoryTier(player, category, earnedAfter);
            }

            // Checked independently of the category tier, so a single eat can produce two
            // announcements.
            int fatnessBefore = FatnessTiersEarned(totalBefore);
            int fatnessAfter  = FatnessTiersEarned(totalBefore + 1);
            if (fatnessAfter > fatnessBefore)
                AnnounceFatnessTier(player, fatnessAfter);
        }

        /// <summary>Re-applies pristine vanilla bases + every *enabled* bonus. When Food Milestones is off, only the
        /// pristine value remains regardless of what is persisted.</summary>
        public static void Apply(Player player)
        {
            if (player == null)
                return;

            CaptureBaseIfNeeded(player);

            // Master kill-switch: when off, the pristine vanillas remain but every milestone bonus is treated as 0,
            // independently of what the per-player store contains.
            bool milestonesOn = ConfigManager.enableMilestones.Value;
            var counts = MilestoneStore.Load(player);
            // Each field is set to captured base plus bonus rather than incremented, so any number
            // of Apply calls gives the same result; example: captured health 25 and a 10-point
            // Fatness bonus gives 35 every time.
            player.m_baseHP      = _pristineBaseHp      + (milestonesOn ? FatnessBonus(counts)      : 0f);
            player.m_baseStamina = _pristineBaseStamina  + (milestonesOn ? StaminaBonus(counts)      : 0f);
            player.m_maxCarryWeight = _pristineMaxCarryWeight + (milestonesOn ? CarryWeightBonus(counts) : 0f);

            // With milestones off every tier is forced to 0, so Sync receives no tiers and no
            // tier-2 flags.
            int meatTiers    = milestonesOn ? TiersEarned(MilestoneStore.Get(counts, CategoryMeat)) : 0;
            int sweetTiers   = milestonesOn ? TiersEarned(MilestoneStore.Get(counts, CategorySweet)) : 0;
            int eitrTiers    = milestonesOn ? TiersEarned(MilestoneStore.Get(counts, CategoryEitr)) : 0;
            int fishTiers    = milestonesOn ? TiersEarned(MilestoneStore.Get(counts, CategoryFish)) : 0;
            int produceTiers = milestonesOn ? TiersEarned(MilestoneStore.Get(counts, CategoryProduce)) : 0;
            int fatnessTiers = milestonesOn ? FatnessTiersEarned(SumAll(counts)) : 0;
            // Fish and produce pass their tier number; the other four pass only whether tier 2 is
            // reached, and >= 2 stays true at tier 3.
            MilestonePerks.Sync(
                player,
                fishTiers,
                produceTiers,
                meatTiers    >= 2,
                sweetTiers   >= 2,
                eitrTiers    >= 2,
                fatnessTiers >= 2);
        }

        /// <summary>Eitr bonus from the per-player store, keyed on the Eitr category total; 0 when Food Milestones
        /// is off.</summary>
        public static float GetEitrBonus(Player player)
        {
            // Apply writes no eitr field, so the eitr bonus is supplied on request through this
            // method instead.
            if (player == null || !ConfigManager.enableMilestones.Value)
                return 0f;

            return EitrBonus(MilestoneStore.Load(player));
        }

        private static void CaptureBaseIfNeeded(Player player)
        {
            if (_capturedBase)
                return;
            CaptureBase(player);
        }

        private static void CaptureBase(Player player)
        {
            // Takes the fields exactly as they stand, which is why OnSpawned calls it before Apply
            // adds any bonus.
            _pristineBaseHp      = player.m_baseHP;
            _pristineBaseStamina  = player.m_baseStamina;
            _pristineMaxCarryWeight = player.m_maxCarryWeight;
            _capturedBase        = true;
        }

        private static void AnnounceCategoryTier(Player player, string category, int tier)
        {
            string award = DescribeTierAward(category, tier);
            player.Message(MessageHud.MessageType.Center, $"You're getting fat! {category} {tier} - {award}");
            if (ConfigManager.debugMode.Value)
                FattyPlugin.Instance.Log.LogInfo($"[Fatty] Milestone: {category} tier {tier} -> {award}.");
        }

        private static void AnnounceFatnessTier(Player player, int tier)
        {
            string award = DescribeTierAward("Fatness", tier);
            player.Message(MessageHud.MessageType.Center, $"You're getting fat! Fatness {tier} - {award}");
            if (ConfigManager.debugMode.Value)
                FattyPlugin.Instance.Log.LogInfo($"[Fatty] Milestone: Fatness tier {tier} -> {award}.");
        }

        /// <summary>Human-readable award for a category tier.</summary>
        internal static string DescribeTierAward(string category, int tier)
        {
            // Tier 2 describes the perk's configured amount, a fraction shown as a percent or a
            // skill value for Meat; tiers 1 and 3 describe their flat amounts; unrecognised
            // categories such as "Unknown" give an empty string.
            switch (category)
            {
                case CategoryMeat:
                    return tier == 2
                        ? $"+{ConfigManager.milestoneTier2MeatSkill.Value:0.#} Sword & Axe skill"
                        : $"+{CarryWeightForTier(tier):0.#} carry weight";
                case CategorySweet:
                    return tier == 2
                        ? $"+{ConfigManager.milestoneTier2StaminaRegen.Value * 100f:0.#}% stamina regen"
                        : $"+{StaminaForTier(tier):0.#} stamina";
                case CategoryEitr:
                    return tier == 2
                        ? $"+{ConfigManager.milestoneTier2EitrRegen.Value * 100f:0.#}% eitr regen"
                        : $"+{EitrForTier(tier):0.#} eitr";
                case CategoryFish:
                    return tier == 2
                        ? $"-{ConfigManager.milestoneTier2FishSwimStamina.Value * 100f:0.#}% swim stamina cost"
                        : $"+{SwimSpeedForTier(tier) * 100f:0.#}% swim speed";
                case CategoryProduce:
                    // Produce has no separate perk text; its regen values are multipliers, so 1.1
                    // shows as +10% and an unknown tier's 1 as +0%.
                    return $"+{(RegenForTier(tier) - 1f) * 100f:0.#}% regen";
                case "Fatness":
                    return tier == 2
                        ? $"+{ConfigManager.milestoneTier2HpRegen.Value * 100f:0.#}% health regen"
                        : $"+{HpForTier(tier):0.#} max health";
                default:
                    return "";
            }
        }

        /// <summary>Carry weight bonus from the meat tiers 1 and 3 (capped).</summary>
        public static float CarryWeightBonus(Dictionary<string, int> counts)
        {
            int tiers = TiersEarned(MilestoneStore.Get(counts, CategoryMeat));
            // Tier 2 adds no flat amount because its reward is a perk; the tier 1 and tier 3
            // amounts add together. Example: values 20 and 40 with cap 50 give min(60, 50) = 50 at
            // three tiers, and 20 at one or two tiers.
            float bonus = (tiers >= 1 ? CarryWeightForTier(1) : 0f)
                        + (tiers >= 3 ? CarryWeightForTier(3) : 0f);
            // A negative cap is raised to 0, which turns the bonus off entirely.
            return Mathf.Min(bonus, Mathf.Max(0f, ConfigManager.milestoneCarryWeightCap.Value));
        }

        /// <summary>
        /// Same shape as CarryWeightBonus, over the Sweet count and the stamina amounts.
        /// </summary>
        public static float StaminaBonus(Dictionary<string, int> counts)
        {
            int tiers = TiersEarned(MilestoneStore.Get(counts, CategorySweet));
            float bonus = (tiers >= 1 ? StaminaForTier(1) : 0f)
                        + (tiers >= 3 ? StaminaForTier(3) : 0f);
            return Mathf.Min(bonus, Mathf.Max(0f, ConfigManager.milestoneStaminaCap.Value));
        }

        /// <summary>
        /// Same shape over the Eitr count; within this class it is read by GetEitrBonus and
        /// Describe.
        /// </summary>
        public static float EitrBonus(Dictionary<string, int> counts)
        {
            int tiers = TiersEarned(MilestoneStore.Get(counts, CategoryEitr));
            float bonus = (tiers >= 1 ? EitrForTier(1) : 0f)
                        + (tiers >= 3 ? EitrForTier(3) : 0f);
            return Mathf.Min(bonus, Mathf.Max(0f, ConfigManager.milestoneEitrCap.Value));
        }

        /// <summary>Max health bonus: both Fatness breakpoints earned, capped at <see cref="ConfigManager.milestoneTotalCap"/>.</summary>
        public static float FatnessBonus(Dictionary<string, int> counts)
        {
            // Uses the total of every category, "Unknown" included, against the separate Fatness
            // breakpoints.
            int total = SumAll(counts);
            int tiers = FatnessTiersEarned(total);
            float bonus = (tiers >= 1 ? HpForTier(1) : 0f)
                        + (tiers >= 3 ? HpForTier(3) : 0f);
            return Mathf.Min(bonus, Mathf.Max(0f, ConfigManager.milestoneTotalCap.Value));
        }

        /// <summary>
        /// An empty map sums to 0, which earns no tier unless a breakpoint is configured at 0 or
        /// below.
        /// </summary>
        private static int SumAll(Dictionary<string, int> counts)
        {
            int total = 0;
            foreach (var kvp in counts)
                total += kvp.Value;
            return total;
        }

        /// <summary>Number of tiers reached for a given eat count (0 = no tier). Reads the configured breakpoints;
        /// thresholds are sorted first so a misconfigured order (e.g. T2 below T1) still counts the higher value.</summary>
        internal static int TiersEarned(int eaten)
        {
            int t1 = ConfigManager.milestoneTier1Count.Value;
            int t2 = ConfigManager.milestoneTier2Count.Value;
            int t3 = ConfigManager.milestoneTier3Count.Value;
            // Three compare-and-swap steps fully order three values. Example: configured 30, 20,
            // 10 becomes 20, 30, 10, then 20, 10, 30, then 10, 20, 30.
            SortAscending(ref t1, ref t2);
            SortAscending(ref t2, ref t3);
            SortAscending(ref t1, ref t2); // after T2/T3 are final, re-check T1/T2 order
            // Checks start from the highest breakpoint, so equal breakpoints skip the lower tier:
            // with 25 for both tiers 2 and 3, 25 eats returns 3.
            if (eaten >= t3) return 3;
            if (eaten >= t2) return 2;
            if (eaten >= t1) return 1;
            return 0;
        }

        /// <summary>Tiers for total eats across all categories (Fatness feature).</summary>
        internal static int FatnessTiersEarned(int totalEaten)
        {
            // Same ordering and lookup as TiersEarned, but with the total-meal breakpoints.
            int t1 = ConfigManager.fatnessTier1Count.Value;
            int t2 = ConfigManager.fatnessTier2Count.Value;
            int t3 = ConfigManager.fatnessTier3Count.Value;
            SortAscending(ref t1, ref t2);
            SortAscending(ref t2, ref t3);
            SortAscending(ref t1, ref t2);
            if (totalEaten >= t3) return 3;
            if (totalEaten >= t2) return 2;
            if (totalEaten >= t1) return 1;
            return 0;
        }

        private static void SortAscending(ref int a, ref int b)
        {
            if (a <= b) return;
            int tmp = a; a = b; b = tmp;
        }

        /// <summary>
        /// Only tiers 1 and 3 carry flat amounts here and in the carry, stamina, eitr and swim
        /// lookups below; tier 2 and any other number give 0 because tier 2 is a perk.
        /// </summary>
        internal static float HpForTier(int tier)
        {
            switch (tier)
            {
                case 1:  return ConfigManager.milestoneTier1Hp.Value;
                case 3:  return ConfigManager.milestoneTier3Hp.Value;
                default: return 0f;
            }
        }

        internal static float CarryWeightForTier(int tier)
        {
            switch (tier)
            {
                case 1:  return ConfigManager.milestoneTier1CarryWeight.Value;
                case 3:  return ConfigManager.milestoneTier3CarryWeight.Value;
                default: return 0f;
            }
        }

        internal static float StaminaForTier(int tier)
        {
            switch (tier)
            {
                case 1:  return ConfigManager.milestoneTier1Stamina.Value;
                case 3:  return ConfigManager.milestoneTier3Stamina.Value;
                default: return 0f;
            }
        }

        internal static float EitrForTier(int tier)
        {
            switch (tier)
            {
                case 1:  return ConfigManager.milestoneTier1Eitr.Value;
                case 3:  return ConfigManager.milestoneTier3Eitr.Value;
                default: return 0f;
            }
        }

        /// <summary>
        /// A fraction of swim speed, which DescribeTierAward shows as a percent.
        /// </summary>
        internal static float SwimSpeedForTier(int tier)
        {
            switch (tier)
            {
                case 1:  return ConfigManager.milestoneTier1SwimSpeed.Value;
                case 3:  return ConfigManager.milestoneTier3SwimSpeed.Value;
                default: return 0f;
            }
        }

        /// <summary>
        /// Unlike the other lookups this has a tier-2 value, and its fallback is 1, a neutral
        /// multiplier, rather than 0.
        /// </summary>
        internal static float RegenForTier(int tier)
        {
            switch (tier)
            {
                case 1:  return ConfigManager.milestoneTier1Regen.Value;
                case 2:  return ConfigManager.milestoneTier2Regen.Value;
                case 3:  return ConfigManager.milestoneTier3Regen.Value;
                default: return 1f;
            }
        }

        /// <summary>Diagnostic summary of the player's milestone progress.</summary>
        public static string Describe(Player player)
        {
            if (player == null)
                return "no player";
            // Reads counts and bonuses whether or not milestones are enabled, so it shows what
            // would apply.
            var counts = MilestoneStore.Load(player);
            var parts = new List<string>();
            AppendIfEaten(parts, counts, CategoryMeat,  "carry weight", CarryWeightBonus(counts));
            AppendIfEaten(parts, counts, CategorySweet, "stamina", StaminaBonus(counts));
            AppendIfEaten(parts, counts, CategoryEitr,  "eitr", EitrBonus(counts));

            // Fish and produce show counts and tiers but no amount, since their effects are passed
            // to MilestonePerks.
            int fish = MilestoneStore.Get(counts, CategoryFish);
            if (fish > 0)
            {
                int tiers = TiersEarned(fish);
                string staminaNote = tiers >= 2 ? ", swim stamina reduced" : "";
                parts.Add($"{CategoryFish}={fish}({tiers} tier(s)) -> swim speed{staminaNote}");
            }

            int produce = MilestoneStore.Get(counts, CategoryProduce);
            if (produce > 0)
            {
                int tiers = TiersEarned(produce);
                parts.Add($"{CategoryProduce}={produce}({tiers} tier(s)) -> regen");
            }

            int total = SumAll(counts);
            if (total > 0)
            {
                int fatnessTiers = FatnessTiersEarned(total);
                string fatnessNote = fatnessTiers >= 2
                    ? ", health regen boosted"
                    : "";
                parts.Add($"Fatness={total}({fatnessTiers} tier(s)) -> +{FatnessBonus(counts):0.#} HP{fatnessNote}");
            }

            // Categories with no meals are left out, so an empty list means every count is zero or
            // below.
            return parts.Count == 0 ? "nothing eaten yet" : string.Join(", ", parts);
        }

        private static void AppendIfEaten(List<string> parts, Dictionary<string, int> counts,
            string category, string statName, float bonus)
        {
            int eaten = MilestoneStore.Get(counts, category);
            if (eaten <= 0)
                return;
            int tiers = TiersEarned(eaten);
            // At tier 2 or above the perk text is appended, since the numeric bonus never includes
            // a tier-2 amount.
            string alt = tiers >= 2
                ? $", tier2 alt: {DescribeTierAward(category, 2)}"
                : "";
            parts.Add($"{category}={eaten}({tiers} tier(s)) -> +{bonus:0.#} {statName}{alt}");
        }
    }
}
