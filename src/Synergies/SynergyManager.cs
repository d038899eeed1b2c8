namespace Fatty.Synergies
{
    using System;
    using System.Collections.Generic;
    using HarmonyLib;
    using UnityEngine;
    using Fatty.Configuration;
    using Fatty.Patches;

    /// <summary>
    /// Evaluates dietary synergies every time the player's food list is recomputed. Per-category
    /// counts drive the synergies (Meat+Produce etc.); drinks are additionally counted via
    /// <see cref="CategoryManager.IsDrinkPrefab"/>. Each active synergy's remaining time follows
    /// the foods that qualify it.
    /// </summary>
    [HarmonyPatch]
    public static class SynergyManager
    {
        public const string DrinkKey = "Drink";

        [HarmonyPatch(typeof(Player), "UpdateFood")]
        [HarmonyPostfix]
        public static void Player_UpdateFood_Postfix(Player __instance, ref List<Player.Food> ___m_foods)
        {
            try
            {
                if (__instance == null) return;
                SEMan seman = __instance.GetSEMan();
                if (seman == null) return;

                bool enabled = ConfigManager.enableSynergies.Value;
                Dictionary<string, int> counts = CountCategories(___m_foods);

                bool balancedDiet = enabled && counts["Meat"] >= 1 && counts["Produce"] >= 1;
                bool sugarRush = enabled && counts["Sweet"] >= 3 && counts["Drink"] >= 1;
                bool fisherman = enabled && counts["Fish"] >= 2 && counts["Produce"] >= 1;
                bool lumberjack = enabled && counts["Meat"] >= 3 && counts["Drink"] >= 1;

                ApplyTimedEffect(seman, SynergyEffects.BalancedDietHash, balancedDiet,
                    Mathf.Min(CategoryRemaining(___m_foods, "Meat", 1), CategoryRemaining(___m_foods, "Produce", 1)));
                ApplyTimedEffect(seman, SynergyEffects.SugarRushHash, sugarRush,
                    Mathf.Min(CategoryRemaining(___m_foods, "Sweet", 3), DrinkRemaining(___m_foods, 1)));
                ApplyTimedEffect(seman, SynergyEffects.FishermanHash, fisherman,
                    Mathf.Min(CategoryRemaining(___m_foods, "Fish", 2), CategoryRemaining(___m_foods, "Produce", 1)));
                ApplyTimedEffect(seman, SynergyEffects.LumberjackHash, lumberjack,
                    Mathf.Min(CategoryRemaining(___m_foods, "Meat", 3), DrinkRemaining(___m_foods, 1)));
                DrinkBuffs.Evaluate(__instance, seman, ___m_foods);
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Dietary Synergies. Reason: {ex}");
            }
        }

        /// <summary>
        /// Counts the player's eaten food by category. Every base category starts at zero, plus a
        /// separate <see cref="DrinkKey"/> bucket. A drink is counted both under its own category
        /// and under "Drink".
        /// </summary>
        public static Dictionary<string, int> CountCategories(List<Player.Food> foods)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (string category in CategoryManager.BaseCategories)
                counts[category] = 0;
            counts[DrinkKey] = 0;

            if (foods == null) return counts;

            foreach (Player.Food entry in foods)
            {
                if (entry == null || entry.m_item == null) continue;

                // Resolve the food's prefab name — see PlayerPatches.ResolvePrefabName.
                string resolved = PlayerPatches.ResolvePrefabName(entry);

                string category = CategoryManager.GetCategoryForPrefab(resolved);
                if (counts.ContainsKey(category))
                    counts[category]++;

                if (CategoryManager.IsDrinkPrefab(resolved))
                    counts[DrinkKey]++;
            }
            return counts;
        }

        // Effects whose activation reached the Max Effect Duration ceiling; each stays off until it
        // stops qualifying.
        private static readonly HashSet<int> _spent = new HashSet<int>();

        /// <summary>
        /// Adds the effect (a synergy, a drink draught or Drunk) when it qualifies and is missing,
        /// removes it when it no longer qualifies, and refreshes its remaining time while it
        /// qualifies. Max Effect Duration (minutes, 0 = no ceiling) bounds one activation: on reaching
        /// it the effect ends even while it still qualifies, and stays gone until it stops qualifying
        /// and qualifies again.
        /// </summary>
        public static void ApplyTimedEffect(SEMan seman, int nameHash, bool qualified, float remaining)
        {
            if (nameHash == 0) return;

            float ceiling = ConfigManager.maxEffectDuration.Value * 60f;
            if (!qualified || ceiling <= 0f)
                _spent.Remove(nameHash);
            else
            {
                // Measured on the activation's own clock (0 for one that starts now). Its
                // time-to-live is kept 1 s past the ceiling, so this check, not the expiry, ends the
                // activation and marks it spent.
                StatusEffect current = seman.GetStatusEffect(nameHash);
                float left = ceiling - (current != null ? current.GetDuration() : 0f);
                if (left <= 0f) _spent.Add(nameHash);
                remaining = Mathf.Min(remaining, left + 1f);
            }
            qualified = qualified && !_spent.Contains(nameHash);

            bool active = seman.HaveStatusEffect(nameHash);
            if (qualified && !active)
            {
                seman.AddStatusEffect(nameHash, true, 0, 0f);
            }
            else if (!qualified && active)
            {
                seman.RemoveStatusEffect(nameHash, false);
            }

            if (qualified)
                PublishRemaining(seman, nameHash, remaining);
        }

        /// <summary>
        /// Sets the synergy's TTL to <paramref name="remaining"/> plus the effect's duration, so its
        /// timer follows the qualifying foods. Does nothing when remaining is not positive.
        /// </summary>
        internal static void PublishRemaining(SEMan seman, int nameHash, float remaining)
        {
            if (remaining <= 0f) return;
            StatusEffect eff = seman.GetStatusEffect(nameHash);
            if (eff == null) return;
            eff.m_ttl = remaining + eff.GetDuration();
        }

        /// <summary>
        /// The <paramref name="need"/>-th largest time-remaining among the player's foods of the
        /// given category; 0 when fewer than <paramref name="need"/> exist.
        /// </summary>
        internal static float CategoryRemaining(List<Player.Food> foods, string category, int need)
        {
            return NthLargestRemaining(foods, prefab => CategoryManager.GetCategoryForPrefab(prefab) == category, need);
        }

        /// <summary>
        /// The <paramref name="need"/>-th largest time-remaining among the player's eaten drinks.
        /// </summary>
        internal static float DrinkRemaining(List<Player.Food> foods, int need)
        {
            return NthLargestRemaining(foods, CategoryManager.IsDrinkPrefab, need);
        }

        /// <summary>
        /// The need-th largest time-remaining among foods matching <paramref name="match"/>; 0 when fewer
        /// than <paramref name="need"/> match.
        /// </summary>
        internal static float NthLargestRemaining(List<Player.Food> foods, Func<string, bool> match, int need)
        {
            if (foods == null || need < 1) return 0f;
            List<float> times = new List<float>();
            foreach (Player.Food entry in foods)
            {
                if (entry == null || entry.m_item == null) continue;
                if (!match(PlayerPatches.ResolvePrefabName(entry))) continue;
                times.Add(entry.m_time);
            }
            if (times.Count < need) return 0f;
            times.Sort();
            times.Reverse();
            return times[need - 1];
        }
    }
}
