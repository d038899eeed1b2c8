/*
 * Persists per-player eating counters in the player's custom data and turns them into stat bonuses
 * and perk tiers. FoodLifetimeLog keeps a per-prefab tally as one comma-joined text value, while
 * FoodMilestones reads and bumps per-category tallies through MilestoneStore. After each tracked
 * eat, RecordEaten saves the new count and calls Apply. Apply rewrites max HP, base stamina and
 * carry weight as a base captured once in static fields plus capped tier bonuses, then hands the
 * tier results to MilestonePerks.Sync. Thresholds and bonus sizes are read from ConfigManager on
 * every call, so a config change shows up on the next Apply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Fatty.Progression
{
    /// <summary>
    /// Lifetime log of how much of each food the player has eaten. Stored as a single
    /// comma-separated "prefabName=count" string in CustomData[CountsKey].
    /// </summary>
    public static class FoodLifetimeLog
    {
        /// <summary>
        /// Every lifetime tally lives under this one custom-data key, so Load and Save always read
        /// and rewrite the whole set at once.
        /// </summary>
        private const string CountsKey = "Fatty.FoodLifetimeCounts";

        /// <summary>
        /// Always returns a new dictionary, which is empty when the player, the custom data or the
        /// stored value is missing, so callers can change it and pass it to Save. Example:
        /// "Bread=3,=2,Fish=x,Ham=0" yields only Bread -&gt; 3.
        /// </summary>
        public static Dictionary<string, int> Load(Player player)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            if (player == null || player.m_customData == null) return counts;

            string raw;
            if (!player.m_customData.TryGetValue(CountsKey, out raw) || string.IsNullOrEmpty(raw)) return counts;

            // Prefab names must not contain ',' or '=': Save writes keys unescaped, and this split
            // plus the first-'=' search would cut such names apart. A repeated name keeps the last
            // count parsed for it.
            foreach (string entry in raw.Split(','))
            {
                int separator = entry.IndexOf('=');
                // Skips entries with no '=', with an empty name (separator at 0) or with nothing
                // after the '=', such as "Bread" or "Bread=".
                if (separator <= 0 || separator == entry.Length - 1) continue;

                string name = entry.Substring(0, separator);
                int amount;
                // Non-numeric, zero and negative amounts are dropped, so only positive counts
                // survive a save-and-load round trip.
                if (int.TryParse(entry.Substring(separator + 1), out amount) && amount > 0)
                    counts[name] = amount;
            }

            return counts;
        }

        /// <summary>
        /// Writes the whole dictionary back, replacing whatever was stored. A null dictionary
        /// leaves the stored value untouched.
        /// </summary>
        public static void Save(Player player, Dictionary<string, int> counts)
        {
            if (player == null || player.m_customData == null || counts == null) return;

            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, int> pair in counts)
            {
                // Zero and negative counts are not written, which matches Load, since Load would
                // discard them anyway.
                if (pair.Value <= 0) continue;
                if (builder.Length > 0) builder.Append(',');
                builder.Append(pair.Key).Append('=').Append(pair.Value);
            }

            // With nothing left to store, the key is removed rather than set to an empty value, so
            // Load returns an empty result from its TryGetValue check.
            if (builder.Length == 0)
                player.m_customData.Remove(CountsKey);
            else
                player.m_customData[CountsKey] = builder.ToString();
        }

        /// <summary>
        /// Does a read-modify-write of the full tally for one eaten prefab. An unseen name starts
        /// from 0 because TryGetValue leaves current at 0 when the key is missing, so the first eat
        /// stores 1.
        /// </summary>
        public static void RecordEaten(Player player, string prefabName)
        {
            if (player == null || string.IsNullOrEmpty(prefabName)) return;

            Dictionary<string, int> counts = Load(player);
            int current;
            counts.TryGetValue(prefabName, out current);
            counts[prefabName] = current + 1;
            Save(player, counts);
        }
    }

    /// <summary>
    /// Tiered, category-gated milestone perks for eating Meat/Sweet/Eitr/Fish/Vegetable foods, plus
    /// a whole-Fatness HP aggregator.
    ///
    /// Max HP/Max Stamina/Max Weight are written as absolute values derived from a captured
    /// pristine base (never compounded against the previous value). Fish/Vegetable never touch
    /// a stat directly: they only feed the skill perks synced through MilestonePerks.
    /// </summary>
    public static class FoodMilestones
    {
        /// <summary>
        /// These are the category keys used for the counts in MilestoneStore and the cases in
        /// DescribeTierAward, and counts are looked up by these exact strings.
        /// </summary>
        private const string CategoryMeat = "Meat";
        private const string CategorySweet = "Sweet";
        private const string CategoryEitr = "Eitr";
        private const string CategoryFish = "Fish";
        private const string CategoryVegetable = "Vegetable";

        // Captured once on first Apply, so every later Apply computes pristine base + bonus
        // as an absolute, reproducible value.
        private static float _pristineBaseHp = 25f;
        private static float _pristineBaseStamina = 75f;
        private static float _pristineMaxCarryWeight = 300f;
        /// <summary>
        /// Set by CaptureBaseIfNeeded. Because these fields are static, the base taken from the
        /// first player passed in serves every later player and world until the process restarts.
        /// </summary>
        private static bool _capturedBase;

        /// <summary>
        /// Re-applies the bonuses fresh for whatever world/save this player just joined.
        /// </summary>
        public static void OnSpawned(Player player)
        {
            if (player == null) return;
            // Capture runs before Apply so that, on the very first spawn, it reads the player's
            // stats before any bonus is written. Apply's own capture call then does nothing.
            CaptureBaseIfNeeded(player);
            Apply(player);
        }

        /// <summary>
        /// Call right after a food item of the given category has been eaten. Counts it and
        /// re-applies the bonuses. Only fires an announcement when a tier is newly reached.
        /// </summary>
        public static void RecordEaten(Player player, string category)
        {
            // With milestones disabled the eat is not counted at all, so tallies stay frozen
            // rather than catching up when the option is turned back on.
            if (player == null || !Configuration.ConfigManager.enableMilestones.Value) return;
            if (string.IsNullOrEmpty(category)) return;

            // Both the category count and the Fatness total are captured before this eat, so
            // a milestone lands on the exact meal that crosses its threshold.
            Dictionary<string, int> counts = MilestoneStore.Load(player);
            int before = MilestoneStore.Get(counts, category);
            int totalBefore = SumAll(counts);

            // The counts are saved before Apply runs because Apply reloads them from the store
            // instead of taking this dictionary.
            counts[category] = before + 1;
            MilestoneStore.Save(player, counts);
            Apply(player);

            int tierBefore;
            int tierAfter;
            // Only categories that MilestoneStore marks as earning milestones get a category
            // announcement, but every counted eat still feeds the Fatness total below.
            if (MilestoneStore.EarnsMilestones(category))
            {
                // Comparing the tier before and after a single increment makes the announcement
                // fire once per threshold. With thresholds 10/25/50, going from 24 to 25 moves
                // tier 1 to 2 and announces tier 2, while 25 to 26 stays at tier 2 and announces
                // nothing.
                tierBefore = TiersEarned(before);
                tierAfter = TiersEarned(before + 1);
                if (tierAfter > tierBefore)
                    AnnounceCategoryTier(player, category, tierAfter);
            }

            // Fatness uses the sum over all stored categories with its own thresholds, so one meal
            // can announce both a category tier and a Fatness tier.
            tierBefore = FatnessTiersEarned(totalBefore);
            tierAfter = FatnessTiersEarned(totalBefore + 1);
            if (tierAfter > tierBefore)
                AnnounceFatnessTier(player, tierAfter);
        }

        /// <summary>
        /// Recomputes Max HP/Max Stamina/Max Weight and all skill-perk bonuses from the current
        /// counts. Called on spawn and after every tracked eat.
        /// </summary>
        public static void Apply(Player player)
        {
            if (player == null) return;
            CaptureBaseIfNeeded(player);

            // When milestones are disabled, Apply still runs and writes the captured base values
            // with zero bonus, which removes bonuses granted earlier instead of leaving them in
            // place.
            bool enabled = Configuration.ConfigManager.enableMilestones.Value;
            Dictionary<string, int> counts = MilestoneStore.Load(player);

            // Each value is assigned absolutely from the captured base, so repeated calls with the
            // same counts give the same value instead of stacking.
            player.m_baseHP = _pristineBaseHp + (enabled ? FatnessBonus(counts) : 0f);
            player.m_baseStamina = _pristineBaseStamina + (enabled ? StaminaBonus(counts) : 0f);
            player.m_maxCarryWeight = _pristineMaxCarryWeight + (enabled ? CarryWeightBonus(counts) : 0f);

            // Fish and Vegetable tiers go to Sync as numbers, while the other categories only pass
            // whether tier 2 was reached. Tier 3 keeps that flag true, so the tier-2 perk stays on
            // alongside the tier-3 stat amount.
            int meatTier = enabled ? TiersEarned(MilestoneStore.Get(counts, CategoryMeat)) : 0;
            int sweetTier = enabled ? TiersEarned(MilestoneStore.Get(counts, CategorySweet)) : 0;
            int eitrTier = enabled ? TiersEarned(MilestoneStore.Get(counts, CategoryEitr)) : 0;
            int fishTier = enabled ? TiersEarned(MilestoneStore.Get(counts, CategoryFish)) : 0;
            int veggieTier = enabled ? TiersEarned(MilestoneStore.Get(counts, CategoryVegetable)) : 0;
            int fatTier = enabled ? FatnessTiersEarned(SumAll(counts)) : 0;

            MilestonePerks.Sync(player,
                fishTier,
                veggieTier,
                meatTier >= 2,
                sweetTier >= 2,
                eitrTier >= 2,
                fatTier >= 2);
        }

        /// <summary>
        /// Extra Eitr from this player's Eitr-category milestone tiers - 0 unless milestones
        /// are enabled and Eitr foods have been eaten enough to tier up.
        /// </summary>
        public static float GetEitrBonus(Player player)
        {
            // Apply does not write eitr; this value is recomputed from the stored counts each time
            // it is asked for.
            if (player == null || !Configuration.ConfigManager.enableMilestones.Value) return 0f;
            return EitrBonus(MilestoneStore.Load(player));
        }

        private static void CaptureBaseIfNeeded(Player player)
        {
            // After the first capture this returns at once, so later changes to these stats made
            // elsewhere are not taken as a new base.
            if (_capturedBase) return;
            _pristineBaseHp = player.m_baseHP;
            _pristineBaseStamina = player.m_baseStamina;
            _pristineMaxCarryWeight = player.m_maxCarryWeight;
            _capturedBase = true;
        }

        /// <summary>
        /// Called only with the newly reached tier. The award text comes from DescribeTierAward,
        /// and the log line is written only in debug mode.
        /// </summary>
        private static void AnnounceCategoryTier(Player player, string category, int tier)
        {
            string award = DescribeTierAward(category, tier);
            player.Message(MessageHud.MessageType.Center,
                string.Format("You're getting fat! {0} {1} - {2}", category, tier, award));

            if (Configuration.ConfigManager.debugMode.Value)
                FattyPlugin.Instance.Log.LogInfo(string.Format(
                    "[Fatty] Milestone: {0} tier {1} -> {2}.", category, tier, award));
        }

        private static void AnnounceFatnessTier(Player player, int tier)
        {
            string award = DescribeTierAward("Fatness", tier);
            player.Message(MessageHud.MessageType.Center,
                string.Format("You're getting fat! Fatness {0} - {1}", tier, award));

            if (Configuration.ConfigManager.debugMode.Value)
                FattyPlugin.Instance.Log.LogInfo(
                    string.Format("[Fatty] Milestone: Fatness tier {0} -> {1}.", tier, award));
        }

        /// <summary>
        /// For tier 2 this describes the alternate perk taken from config. Tiers 1 and 3 describe
        /// the stat amount, and any other tier number gets an amount of 0 from the ForTier helpers.
        /// Unknown categories return an empty string.
        /// </summary>
        internal static string DescribeTierAward(string category, int tier)
        {
            switch (category)
            {
                case CategoryMeat:
                    return tier == 2
                        ? string.Format("+{0:0.#} Sword & Axe skill",
                            Configuration.ConfigManager.milestoneTier2MeatSkill.Value)
                        : string.Format("+{0:0.#} carry weight", CarryWeightForTier(tier));
                case CategorySweet:
                    return tier == 2
                        ? string.Format("+{0:0.#}% stamina regen",
                            Configuration.ConfigManager.milestoneTier2StaminaRegen.Value * 100f)
                        : string.Format("+{0:0.#} stamina", StaminaForTier(tier));
                case CategoryEitr:
                    return tier == 2
                        ? string.Format("+{0:0.#}% eitr regen",
                            Configuration.ConfigManager.milestoneTier2EitrRegen.Value * 100f)
                        : string.Format("+{0:0.#} eitr", EitrForTier(tier));
                // Fish config values are fractions printed as percents, so 0.1 shows as "10%".
                case CategoryFish:
                    return tier == 2
                        ? string.Format("-{0:0.#}% swim stamina cost",
                            Configuration.ConfigManager.milestoneTier2FishSwimStamina.Value * 100f)
                        : string.Format("+{0:0.#}% swim speed", SwimSpeedForTier(tier) * 100f);
                case CategoryVegetable:
                    // RegenForTier returns a multiplier, so 1.15 prints as "+15% regen" and the
                    // default of 1 prints as "+0%". Vegetable has no separate tier-2 perk text.
                    return string.Format("+{0:0.#}% regen", (RegenForTier(tier) - 1f) * 100f);
                // Fatness is not one of the category constants; only AnnounceFatnessTier passes
                // this string.
                case "Fatness":
                    return tier == 2
                        ? string.Format("+{0:0.#}% health regen",
                            Configuration.ConfigManager.milestoneTier2HpRegen.Value * 100f)
                        : string.Format("+{0:0.#} max health", HpForTier(tier));
                default:
                    return "";
            }
        }

        // Stat bonuses stack with prior tiers (T1 + T3 both apply).

        public static float CarryWeightBonus(Dictionary<string, int> counts)
        {
            // Tier 2 adds nothing here because it grants the alternate perk instead. Example: with
            // a tier-1 amount of 10, a tier-3 amount of 20 and the count at tier 3, raw is 30; a
            // cap of 25 then gives 25, and a negative cap acts as 0.
            int tiers = TiersEarned(MilestoneStore.Get(counts, CategoryMeat));
            float raw = (tiers >= 1 ? CarryWeightForTier(1) : 0f) + (tiers >= 3 ? CarryWeightForTier(3) : 0f);
            return Mathf.Min(raw, Mathf.Max(0f, Configuration.ConfigManager.milestoneCarryWeightCap.Value));
        }

        public static float StaminaBonus(Dictionary<string, int> counts)
        {
            // Same shape as CarryWeightBonus, but using the Sweet count, the stamina amounts and
            // the stamina cap.
            int tiers = TiersEarned(MilestoneStore.Get(counts, CategorySweet));
            float raw = (tiers >= 1 ? StaminaForTier(1) : 0f) + (tiers >= 3 ? StaminaForTier(3) : 0f);
            return Mathf.Min(raw, Mathf.Max(0f, Configuration.ConfigManager.milestoneStaminaCap.Value));
        }

        public static float EitrBonus(Dictionary<string, int> counts)
        {
            // Same shape again, using the Eitr count, amounts and cap; only GetEitrBonus and
            // Describe call this.
            int tiers = TiersEarned(MilestoneStore.Get(counts, CategoryEitr));
            float raw = (tiers >= 1 ? EitrForTier(1) : 0f) + (tiers >= 3 ? EitrForTier(3) : 0f);
            return Mathf.Min(raw, Mathf.Max(0f, Configuration.ConfigManager.milestoneEitrCap.Value));
        }

        public static float FatnessBonus(Dictionary<string, int> counts)
        {
            // Uses the all-category total against the Fatness thresholds rather than any single
            // category count.
            int totalTiers = FatnessTiersEarned(SumAll(counts));
            float raw = (totalTiers >= 1 ? HpForTier(1) : 0f) + (totalTiers >= 3 ? HpForTier(3) : 0f);
            return Mathf.Min(raw, Mathf.Max(0f, Configuration.ConfigManager.milestoneTotalCap.Value));
        }

        /// <summary>
        /// Adds every stored entry, including any key besides the five category names; an empty
        /// dictionary gives 0.
        /// </summary>
        private static int SumAll(Dictionary<string, int> counts)
        {
            int total = 0;
            foreach (KeyValuePair<string, int> pair in counts)
                total += pair.Value;
            return total;
        }

        /// <summary>
        /// Which tier (at most 3) a category count has reached against the sorted per-category
        /// thresholds: >= tier3Count -> 3, >= tier2Count -> 2, >= tier1Count -> 1, otherwise 0.
        /// </summary>
        internal static int TiersEarned(int eaten)
        {
            // The three compare-and-swap steps sort the configured thresholds, so they work in any
            // config order. Example: 50, 10, 30 becomes 10, 50, 30 after the first swap and 10,
            // 30, 50 after the second, and the third leaves it unchanged; 35 eaten then yields
            // tier 2.
            int a = Configuration.ConfigManager.milestoneTier1Count.Value;
            int b = Configuration.ConfigManager.milestoneTier2Count.Value;
            int c = Configuration.ConfigManager.milestoneTier3Count.Value;
            SortAscending(ref a, ref b);
            SortAscending(ref b, ref c);
            SortAscending(ref a, ref b);

            // Checked from the highest threshold down, so a count past several thresholds returns
            // the top one. A threshold of 0 or less means even a count of 0 reaches that tier.
            if (eaten >= c) return 3;
            if (eaten >= b) return 2;
            if (eaten >= a) return 1;
            return 0;
        }

        /// <summary>
        /// Same sorting and checks as TiersEarned, but with the separate Fatness thresholds applied
        /// to the all-category total.
        /// </summary>
        internal static int FatnessTiersEarned(int totalEaten)
        {
            int a = Configuration.ConfigManager.fatnessTier1Count.Value;
            int b = Configuration.ConfigManager.fatnessTier2Count.Value;
            int c = Configuration.ConfigManager.fatnessTier3Count.Value;
            SortAscending(ref a, ref b);
            SortAscending(ref b, ref c);
            SortAscending(ref a, ref b);

            if (totalEaten >= c) return 3;
            if (totalEaten >= b) return 2;
            if (totalEaten >= a) return 1;
            return 0;
        }

        /// <summary>
        /// Swaps only when the two values are out of order and leaves equal values in place.
        /// </summary>
        private static void SortAscending(ref int a, ref int b)
        {
            if (a > b)
            {
                int temp = a;
                a = b;
                b = temp;
            }
        }

        /// <summary>
        /// Only tiers 1 and 3 carry a stat amount, since tier 2 is the alternate perk. Tier 2 and
        /// any other number give 0, which the Bonus methods rely on when they add tier 1 and tier
        /// 3.
        /// </summary>
        internal static float HpForTier(int tier)
        {
            switch (tier)
            {
                case 1: return Configuration.ConfigManager.milestoneTier1Hp.Value;
                case 3: return Configuration.ConfigManager.milestoneTier3Hp.Value;
                default: return 0f;
            }
        }

        internal static float CarryWeightForTier(int tier)
        {
            switch (tier)
            {
                case 1: return Configuration.ConfigManager.milestoneTier1CarryWeight.Value;
                case 3: return Configuration.ConfigManager.milestoneTier3CarryWeight.Value;
                default: return 0f;
            }
        }

        internal static float StaminaForTier(int tier)
        {
            switch (tier)
            {
                case 1: return Configuration.ConfigManager.milestoneTier1Stamina.Value;
                case 3: return Configuration.ConfigManager.milestoneTier3Stamina.Value;
                default: return 0f;
            }
        }

        internal static float EitrForTier(int tier)
        {
            switch (tier)
            {
                case 1: return Configuration.ConfigManager.milestoneTier1Eitr.Value;
                case 3: return Configuration.ConfigManager.milestoneTier3Eitr.Value;
                default: return 0f;
            }
        }

        internal static float SwimSpeedForTier(int tier)
        {
            switch (tier)
            {
                case 1: return Configuration.ConfigManager.milestoneTier1SwimSpeed.Value;
                case 3: return Configuration.ConfigManager.milestoneTier3SwimSpeed.Value;
                default: return 0f;
            }
        }

        /// <summary>
        /// Unlike the stat helpers, this covers tier 2 too and returns a multiplier, where 1 means
        /// no change for tier 0 or any other number.
        /// </summary>
        internal static float RegenForTier(int tier)
        {
            switch (tier)
            {
                case 1: return Configuration.ConfigManager.milestoneTier1Regen.Value;
                case 2: return Configuration.ConfigManager.milestoneTier2Regen.Value;
                case 3: return Configuration.ConfigManager.milestoneTier3Regen.Value;
                default: return 1f;
            }
        }

        /// <summary>
        /// Debug summary of the player's milestone counts, tiers and bonuses.
        /// </summary>
        public static string Describe(Player player)
        {
            if (player == null) return "no player";

            // Uses the same counts and bonus functions as Apply but does not check the enable
            // switch, so it reports bonuses even while milestones are disabled.
            Dictionary<string, int> counts = MilestoneStore.Load(player);
            List<string> parts = new List<string>();

            AppendIfEaten(parts, counts, CategoryMeat, "carry weight", CarryWeightBonus(counts));
            AppendIfEaten(parts, counts, CategorySweet, "stamina", StaminaBonus(counts));
            AppendIfEaten(parts, counts, CategoryEitr, "eitr", EitrBonus(counts));
            // Fish and Vegetable get their own lines because they add no flat stat amount to
            // report.
            int fish = MilestoneStore.Get(counts, CategoryFish);
            if (fish > 0)
            {
                int tiers = TiersEarned(fish);
                string alt2 = tiers >= 2 ? string.Format(", swim stamina reduced") : "";
                parts.Add(string.Format("{0}={1}({2} tier(s)) -> swim speed{3}", CategoryFish, fish, tiers, alt2));
            }
            int veggie = MilestoneStore.Get(counts, CategoryVegetable);
            if (veggie > 0)
                parts.Add(string.Format("{0}={1}({2} tier(s)) -> regen", CategoryVegetable, veggie, TiersEarned(veggie)));
            // The Fatness line appears whenever anything has been counted and shows the capped HP
            // bonus from FatnessBonus.
            int total = SumAll(counts);
            if (total > 0)
            {
                int fatTiers = FatnessTiersEarned(total);
                string fatAlt = fatTiers >= 2 ? ", health regen boosted" : "";
                parts.Add(string.Format("Fatness={0}({1} tier(s)) -> +{2:0.#} HP{3}",
                    total, fatTiers, FatnessBonus(counts), fatAlt));
            }

            // When every count is zero or the dictionary is empty, no part is added and this
            // fallback text is returned.
            return parts.Count > 0 ? string.Join(", ", parts) : "nothing eaten yet";
        }

        private static void AppendIfEaten(List<string> parts, Dictionary<string, int> counts,
            string category, string statName, float bonus)
        {
            // Categories with no eats are left out entirely. At tier 2 and above, the line also
            // names the alternate perk, using DescribeTierAward.
            int eaten = MilestoneStore.Get(counts, category);
            if (eaten <= 0) return;

            int tiers = TiersEarned(eaten);
            string alt2 = tiers >= 2
                ? ", tier2 alt: " + DescribeTierAward(category, 2)
                : "";
            parts.Add(string.Format("{0}={1}({2} tier(s)) -> +{3:0.#} {4}{5}",
                category, eaten, tiers, bonus, statName, alt2));
        }
    }
}
