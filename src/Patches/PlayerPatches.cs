/*
 * Enforces the mod's stomach rules and recomputes stats by patching the player's eating methods
 * with Harmony. CanAddFood is the one accept or reject rule used by the CanEat, EatFood,
 * CanConsumeItem and ConsumeItem patches, so every path agrees about a dish. EatFood appends one
 * entry per portion, keyed by resolved prefab name, with a time from GetBurnTime.
 * GetTotalFoodValue is split three ways: a prefix stashes the food list so vanilla sums nothing, a
 * postfix restores it and adds stack- and decay-scaled totals, and a finalizer restores it if
 * anything threw. Two UpdateFood prefixes add stacked regen and snapshot older duplicates, which a
 * postfix writes back.
 */
using System;
using System.Collections.Generic;
using Fatty.Compat;
using Fatty.Configuration;
using Fatty.Progression;
using Fatty.Regen;
using Fatty.Synergies;
using HarmonyLib;
using UnityEngine;

namespace Fatty.Patches
{
    /// <summary>
    /// Each patch method names its own target, and the class-level attribute lets Harmony's
    /// PatchAll find them.
    /// </summary>
    [HarmonyPatch]
    public static class PlayerPatches
    {
        private const int VanillaFoodSlots = 3;

        /// <summary>Number of distinct food slots, clamped to 1..10.</summary>
        public static int MaxFoodSlots => Mathf.Clamp(ConfigManager.foodSlots.Value, 1, 10);
        /// <summary>How many separate drink slots exist; 0 makes drinks count as ordinary foods.</summary>
        public static int MaxDrinkSlots => Mathf.Clamp(ConfigManager.drinkSlots.Value, 0, 4);

        /// <summary>Pure acceptance rule shared by all three paths, so Player.CanEat, CanConsumeItem and EatFood can never disagree.</summary>
        public static bool CanAddFood(List<Player.Food> foods, ItemDrop.ItemData item, out string blockMessage)
        {
            // Null stays the message for every accepted item and for an item without shared data.
            blockMessage = null;

            // An item without shared data is rejected silently; the patch callers check for this
            // first and defer to vanilla instead.
            if (item == null || item.m_shared == null)
            {
                return false;
            }

            string newPrefab = ResolvePrefabName(item);
            bool newIsDrink = CategoryManager.IsDrinkPrefab(newPrefab);
            int foodSlotCount = MaxFoodSlots;
            int drinkSlots = MaxDrinkSlots;
            // With drinkSlots at 0, drinksAreFoods makes the new drink count against the food
            // slots, and the loop below also files existing drinks as food types.
            bool drinksAreFoods = drinkSlots == 0;
            bool countAsDrink = newIsDrink && !drinksAreFoods;

            // sameFood counts copies of this exact prefab already eaten, while the sets count
            // distinct prefabs per category, so five copies of one dish still fill only one slot.
            int sameFood = 0;
            HashSet<string> foodTypes = new HashSet<string>();
            HashSet<string> drinkTypes = new HashSet<string>();
            if (foods != null)
            {
                foreach (Player.Food food in foods)
                {
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                    {
                        continue;
                    }

                    string existingPrefab = ResolvePrefabName(food);
                    if (existingPrefab == newPrefab)
                    {
                        sameFood++;
                    }

                    // Existing entries are split the same way as the new item, so a drink never
                    // uses a food slot while drink slots exist.
                    if (!drinksAreFoods && CategoryManager.IsDrinkPrefab(existingPrefab))
                    {
                        drinkTypes.Add(existingPrefab);
                    }
                    else
                    {
                        foodTypes.Add(existingPrefab);
                    }
                }
            }

            // The stack limit is at least 1 even if the setting is 0 or negative. Example: with a
            // limit of 3 and two copies eaten, sameFood is 2 and the third is allowed; after that
            // sameFood is 3 and the next one is blocked.
            int maxStacks = Mathf.Max(1, ConfigManager.maxFoodStacks.Value);
            if (sameFood >= maxStacks)
            {
                blockMessage = "You cannot eat any more of this right now!";
                LogBlock(newPrefab, newIsDrink, sameFood, maxStacks, foodTypes.Count, drinkTypes.Count, blockMessage);
                return false;
            }

            // Free "another portion" checks only apply to meals that are not already in the stomach.
            if (sameFood == 0)
            {
                // Separate drink slot fills up first and does NOT eat into the food slots.
                if (countAsDrink && drinkTypes.Count >= drinkSlots)
                {
                    blockMessage = drinkSlots == 1 ? "Drink slot is full!" : "Drink slots are full!";
                    LogBlock(newPrefab, newIsDrink, sameFood, maxStacks, foodTypes.Count, drinkTypes.Count, blockMessage);
                    return false;
                }

                // Example: with 3 food slots and three distinct dishes present, a fourth new dish
                // is blocked, but another portion of one of those three still passes because
                // sameFood is nonzero.
                if (!countAsDrink && foodTypes.Count >= foodSlotCount)
                {
                    blockMessage = "Food slots are full!";
                    LogBlock(newPrefab, newIsDrink, sameFood, maxStacks, foodTypes.Count, drinkTypes.Count, blockMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Seconds of unscaled time, so pausing or a changed time scale does not alter the
        /// interval.
        /// </summary>
        private const float BlockLogCooldown = 5f;

        // Eat checks run far more often than once per action, so block logs are deduped by (food, reason).
        private static readonly Dictionary<string, float> _lastBlockLog = new Dictionary<string, float>();

        /// <summary>
        /// Logs a block at most once per prefab and reason every five seconds; the key joins both
        /// with a '|' separator.
        /// </summary>
        private static void LogBlock(string prefabName, bool isDrink, int sameFood, int maxStacks, int foodTypeCount, int drinkTypeCount, string reason)
        {
            string key = prefabName + "|" + reason;
            float now = Time.unscaledTime;
            // Within the cooldown the log is dropped and the old timestamp is kept, so a steady
            // stream of checks logs once every five seconds.
            if (_lastBlockLog.TryGetValue(key, out float last) && (now - last) < BlockLogCooldown)
            {
                return;
            }

            _lastBlockLog[key] = now;
            FattyPlugin.Instance.Log.LogInfo(string.Format(
                "[Fatty] Blocked eating '{0}' (category={1}, sameFood={2}/{3}, foodTypes={4}/{5}, drinkTypes={6}/{7}): {8}",
                prefabName,
                isDrink ? "Drink" : "Food",
                sameFood, maxStacks,
                foodTypeCount, MaxFoodSlots,
                drinkTypeCount, MaxDrinkSlots,
                reason));
        }

        /// <summary>
        /// Resolves the identity used for stacking, slot counting and categories, in this order:
        /// the drop prefab's name, then a saved name unless it starts with '$', then a
        /// CategoryManager lookup from the shared in-game name, then the raw in-game name or saved
        /// name. The result is an empty string only when all of them are missing.
        /// </summary>
        public static string ResolvePrefabName(ItemDrop.ItemData item, string savedName = null)
        {
            if (item != null && item.m_dropPrefab != null && !string.IsNullOrEmpty(item.m_dropPrefab.name))
            {
                return item.m_dropPrefab.name;
            }

            // A saved name beginning with '$' is treated as a localization token and passed over
            // for the mapped lookup.
            if (!string.IsNullOrEmpty(savedName) && !IsLocalizationToken(savedName))
            {
                return savedName;
            }

            string inGameName = item?.m_shared?.m_name;
            if (!string.IsNullOrEmpty(inGameName))
            {
                string mapped = CategoryManager.GetPrefabNameForInGameName(inGameName);
                if (!string.IsNullOrEmpty(mapped))
                {
                    return mapped;
                }
            }

            // Falls back to the raw in-game name even if it is a '$' token, so unmapped items
            // still get a consistent key.
            return inGameName ?? savedName ?? string.Empty;
        }

        /// <summary>
        /// Food entries pass their own m_name as the saved name; EatFood fills it with the resolved
        /// prefab name.
        /// </summary>
        public static string ResolvePrefabName(Player.Food food)
        {
            if (food == null)
            {
                return string.Empty;
            }

            return ResolvePrefabName(food.m_item, food.m_name);
        }

        private static bool IsLocalizationToken(string s)
        {
            return s.Length > 0 && s[0] == '$';
        }

        /// <summary>
        /// Maps a 0-based copy index to a benefit multiplier. The first copy gets full value, the
        /// second and third use the step 1 and step 2 settings, and every later copy shares step 3.
        /// Negative indices count as the first copy.
        /// </summary>
        private static float GetStackMultiplier(int stackIndex)
        {
            if (stackIndex <= 0)
            {
                return 1f;
            }

            if (stackIndex == 1)
            {
                return ConfigManager.stackDiminishingReturnStep1.Value;
            }

            if (stackIndex == 2)
            {
                return ConfigManager.stackDiminishingReturnStep2.Value;
            }

            return ConfigManager.stackDiminishingReturnStep3.Value;
        }

        // seen[name] = how many times this dish has already been seen before now = 0-based stack index of the current tile (0 = first).
        private static int NextStackIndex(Dictionary<string, int> seen, string prefabName)
        {
            // Records this occurrence and returns the count before it. Example: for the list A, B,
            // A the calls return 0, 0, 1, so the second A gets the step 1 multiplier. Each pass
            // over a food list needs a fresh dictionary.
            seen.TryGetValue(prefabName, out int prior);
            seen[prefabName] = prior + 1;
            return prior;
        }

        /// <summary>
        /// Per-entry result of ComputeContribution, keeping the intermediate factors next to the
        /// scaled stats so callers can reuse the stack index, multiplier and decay.
        /// </summary>
        internal struct FoodContribution
        {
            public Player.Food Food;
            public string Name;
            public int StackIndex;      // 0 = first, 1 = second, 2+ = third and beyond
            public float Multiplier;
            public float DecayFactor;   // 1 when decay is off
            public float BurnTime;      // effective duration, 0 = infinite
            public float Hp;
            public float Stamina;
            public float Eitr;
        }

        // The single place a food tile becomes numbers.
        internal static FoodContribution ComputeContribution(Player.Food food, Dictionary<string, int> seen,
            bool noDecay, float durationMultiplier, float hpBenefit, float staminaBenefit, float eitrBenefit)
        {
            // Food, m_item and m_shared must be non-null, and callers filter them first. Each call
            // advances seen, so entries have to be passed in list order for the stack indices to
            // match the regen pass.
            ItemDrop.ItemData.SharedData shared = food.m_item.m_shared;
            string name = ResolvePrefabName(food);
            int stackIndex = NextStackIndex(seen, name);
            float multiplier = GetStackMultiplier(stackIndex);

            float burnTime = GetBurnTime(food.m_item, durationMultiplier);

            // At no-decay the factor is pinned to full energy.
            float decay = 1f;
            if (!noDecay)
            {
                // The remaining fraction m_time / burnTime is clamped to 0..1 and raised to 0.3,
                // so value falls slowly at first and steeply near the end. Example: half the time
                // left gives about 0.81 and a tenth left about 0.50. With no burn time the entry
                // contributes nothing.
                decay = burnTime > 0f ? Mathf.Pow(Mathf.Clamp01(food.m_time / burnTime), 0.3f) : 0f;
            }

            // Each stat is base value × decay × stack multiplier × benefit. Example: a 50-health
            // dish at full time, eaten as a second copy with a step 1 of 0.5 and a benefit of 1,
            // adds 25 health.
            return new FoodContribution
            {
                Food = food,
                Name = name,
                StackIndex = stackIndex,
                Multiplier = multiplier,
                DecayFactor = decay,
                BurnTime = burnTime,
                Hp = shared.m_food * decay * multiplier * hpBenefit,
                Stamina = shared.m_foodStamina * decay * multiplier * staminaBenefit,
                Eitr = shared.m_foodEitr * decay * multiplier * eitrBenefit,
            };
        }

        /// <summary>
        /// Replaces vanilla CanEat whenever the item has shared data: returning false skips the
        /// original and __result carries CanAddFood's verdict. On an exception it logs and returns
        /// true so the vanilla check runs instead.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.CanEat))]
        [HarmonyPrefix]
        public static bool CanEat_Prefix(Player __instance, ItemDrop.ItemData item, bool showMessages, ref bool __result)
        {
            try
            {
                if (item == null || item.m_shared == null)
                {
                    return true;
                }

                bool canEat = CanAddFood(__instance.GetFoods(), item, out string blockMessage);

                // Messages appear only when the caller asks for them, unlike EatFood_Prefix, which
                // always shows a block.
                if (!canEat && showMessages && !string.IsNullOrEmpty(blockMessage))
                {
                    __instance.Message(MessageHud.MessageType.Center, blockMessage);
                }

                __result = canEat;
                return false;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Eat Rules (CanEat). Reason: {e}");
                return true;
            }
        }

        /// <summary>
        /// Takes over eating entirely: it rechecks the rules, appends an entry, shows the gain,
        /// records progression and recomputes stats. ___m_foods is the player's own food list
        /// injected by Harmony, so Add writes straight into the stomach.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
        [HarmonyPrefix]
        public static bool EatFood_Prefix(
            Player __instance,
            ItemDrop.ItemData item,
            ref List<Player.Food> ___m_foods,
            ref bool __result
        )
        {
            try
            {
                if (item == null || item.m_shared == null)
                {
                    return true;
                }

                // Same authority as CanEat / CanConsumeItem. A blocked eat is messaged regardless of
                // showMessages and reported as failed.
                if (!CanAddFood(___m_foods, item, out string blockMessage))
                {
                    if (!string.IsNullOrEmpty(blockMessage))
                    {
                        __instance.Message(MessageHud.MessageType.Center, blockMessage);
                    }

                    __result = false;
                    return false;
                }

                // The burn time uses the same duration multiplier that GetTotalFoodValue later
                // divides by, so a fresh entry starts at a decay factor of 1.
                float durationMultiplier = FoodDuration.GetMultiplier();
                float burnTime = GetBurnTime(item, durationMultiplier);

                // Nothing to base a burn clock on: no food burn time AND no usable status-effect
                // duration. Taking a slot would stack it forever, so the item is consumed
                // without occupying a slot.
                if (burnTime <= 0f)
                {
                    if (ConfigManager.debugMode.Value)
                    {
                        FattyPlugin.Instance.Log.LogInfo($"[Fatty Debug] '{ResolvePrefabName(item)}' has no food burn time and no status-effect duration; not taking a slot.");
                    }

                    __result = true;
                    return false;
                }

                // Food is stored by prefab name, not by InstanceId.
                Player.Food foodEntry = new Player.Food
                {
                    m_name = ResolvePrefabName(item),
                    m_item = item,
                    m_time = burnTime,
                    m_health = item.m_shared.m_food,
                    m_stamina = item.m_shared.m_foodStamina,
                    m_eitr = item.m_shared.m_foodEitr,
                };

                // Every portion is a separate entry, even for an identical dish; stacking is
                // worked out later by counting entries with the same name. m_time starts at the
                // full scaled burn time and is what the decay factor measures.
                ___m_foods.Add(foodEntry);

                // The message lists only positive stats and shows the base values, even for a
                // stacked copy whose real contribution is reduced by its multiplier.
                string message = string.Empty;
                if (item.m_shared.m_food > 0f)
                {
                    message += " +" + item.m_shared.m_food.ToString() + " $item_food_health ";
                }
                if (item.m_shared.m_foodStamina > 0f)
                {
                    message += " +" + item.m_shared.m_foodStamina.ToString() + " $item_food_stamina ";
                }
                if (item.m_shared.m_foodEitr > 0f)
                {
                    message += " +" + item.m_shared.m_foodEitr.ToString() + " $item_food_eitr ";
                }
                if (!string.IsNullOrWhiteSpace(message))
                {
                    __instance.Message(MessageHud.MessageType.Center, message);
                }

                // Milestones receive the category of the resolved prefab, and the lifetime log
                // receives the prefab name itself.
                FoodMilestones.RecordEaten(__instance, CategoryManager.GetCategoryForPrefab(foodEntry.m_name));
                FoodLifetimeLog.RecordEaten(__instance, foodEntry.m_name);

                // Run the same recalculation vanilla runs after eating.
                __instance.UpdateFood(0f, true);

                if (ConfigManager.debugMode.Value)
                {
                    FattyPlugin.Instance.Log.LogInfo($"[Fatty Debug] Ate '{foodEntry.m_name}'. Total slots used: {___m_foods.Count}");
                }

                // Returning false with __result true skips vanilla's own eating, so the item is
                // never added twice.
                __result = true;
                return false;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Eat Handling (EatFood). Reason: {e}");
                return true;
            }
        }

        // Hides the food list from the vanilla total; the postfix restores it and adds the mod's own totals.
        [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Last)]
        public static void GetTotalFoodValue_Prefix(List<Player.Food> ___m_foods)
        {
            try
            {
                // Priority.Last runs this after other prefixes, so they still see the full list.
                // The _foodsStashed guard stops a second call from overwriting a stash that has
                // not been restored yet. An empty list needs no stash because vanilla would add
                // nothing.
                if (_foodsStashed || ___m_foods == null || ___m_foods.Count == 0)
                {
                    return;
                }

                // Entries move into the shared static list while the player's list stays the same
                // object, so the restore refills it in place.
                _stashedFoods.Clear();
                _stashedFoods.AddRange(___m_foods);
                ___m_foods.Clear();
                _foodsStashed = true;
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Totals (stash). Reason: {e}");
            }
        }

        /// <summary>
        /// Priority.First restores the list before other postfixes run, so they see the real foods.
        /// hp, stamina and eitr arrive holding vanilla's totals computed over an empty list, and
        /// the mod's food values are added on top.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.First)]
        public static void GetTotalFoodValue_Postfix(
            Player __instance,
            ref float hp,
            ref float stamina,
            ref float eitr,
            List<Player.Food> ___m_foods
        )
        {
            // Restore first, also on the exception path, so the game never sees an empty food list.
            RestoreFoods(___m_foods);
            try
            {
                if (___m_foods == null)
                {
                    return;
                }

                // These two start from the same base totals but collect only unscaled, decayed
                // values from the first three distinct foods, giving RegenScaling a second figure
                // alongside the modded totals.
                float refStamina = stamina;
                float refEitr = eitr;

                bool noDecay = ConfigManager.noFoodDecay.Value;
                float durationMultiplier = FoodDuration.GetMultiplier();
                float hpBenefit = FoodDuration.GetHealthBenefit();
                float staminaBenefit = FoodDuration.GetStaminaBenefit();
                float eitrBenefit = FoodDuration.GetEitrBenefit();

                float foodHp = 0f;
                float foodStamina = 0f;
                float foodEitr = 0f;

                // A single seen dictionary covers the whole pass, so each entry's stack index
                // depends on how many earlier entries share its name.
                Dictionary<string, int> seen = new Dictionary<string, int>();
                int distinctFoodCount = 0;

                foreach (Player.Food food in ___m_foods)
                {
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                    {
                        continue;
                    }

                    ItemDrop.ItemData.SharedData shared = food.m_item.m_shared;
                    FoodContribution con = ComputeContribution(food, seen, noDecay, durationMultiplier, hpBenefit, staminaBenefit, eitrBenefit);
                    // distinctFoodCount counts distinct names in list order; the first copy of a
                    // fourth distinct dish brings it to 4.
                    if (con.StackIndex == 0)
                    {
                        distinctFoodCount++;
                    }

                    foodHp += con.Hp;
                    foodStamina += con.Stamina;
                    foodEitr += con.Eitr;

                    // Every entry, duplicates included, asks for a drink bonus with its own stack
                    // multiplier.
                    foodHp += DrinkBuffs.GetMaxHealthBonus(con.Name, con.Multiplier);

                    // Regen scaling only counts the first copy of the first three distinct foods.
                    if (con.StackIndex == 0 && distinctFoodCount <= VanillaFoodSlots)
                    {
                        // Example: with first copies of A, B, C and D in that order, only A, B and
                        // C are added here; D and a second A are not.
                        refStamina += shared.m_foodStamina * con.DecayFactor;
                        refEitr += shared.m_foodEitr * con.DecayFactor;
                    }
                }

                hp += foodHp;
                stamina += foodStamina;
                eitr += foodEitr;

                // The milestone eitr bonus is added to the finished eitr total just before
                // RegenScaling receives it, so it is not part of refEitr.
                eitr += FoodMilestones.GetEitrBonus(__instance);
                RegenScaling.Apply(__instance, stamina, refStamina, eitr, refEitr);
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Totals (GetTotalFoodValue). Reason: {e}");
            }
        }

        /// <summary>
        /// Harmony finalizers run even when the original or a patch throws, so the stash is put
        /// back in every case. RestoreFoods does nothing if the postfix has already restored it.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        [HarmonyFinalizer]
        public static void GetTotalFoodValue_Finalizer(List<Player.Food> ___m_foods)
        {
            RestoreFoods(___m_foods);
        }

        /// <summary>
        /// The flag is cleared first so a second call from the finalizer does nothing. The stash is
        /// emptied in finally so entries are not held between calls. Clear followed by AddRange
        /// refills the same list instance the game holds.
        /// </summary>
        private static void RestoreFoods(List<Player.Food> foods)
        {
            if (!_foodsStashed)
            {
                return;
            }

            _foodsStashed = false;
            try
            {
                if (foods == null)
                {
                    return;
                }

                foods.Clear();
                foods.AddRange(_stashedFoods);
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Totals (restore). Reason: {e}");
            }
            finally
            {
                _stashedFoods.Clear();
            }
        }

        // The one place the mod reads a food's duration from: eating and the decay clock.
        private static float GetBurnTime(ItemDrop.ItemData item, float durationMultiplier)
        {
            ItemDrop.ItemData.SharedData shared = item?.m_shared;
            if (shared == null)
            {
                return 0f;
            }

            // The fallback order is the food burn time, then the consume status effect's ttl,
            // then, for drinks, at least the configured drink duration. A value still not positive
            // returns 0, which EatFood treats as not taking a slot.
            float burnTime = shared.m_foodBurnTime;
            if (burnTime <= 0f)
            {
                if (shared.m_consumeStatusEffect != null)
                {
                    burnTime = shared.m_consumeStatusEffect.m_ttl;
                }

                // Drink-category dishes without a food burn time last at least the configured drink duration.
                if (CategoryManager.IsDrinkPrefab(ResolvePrefabName(item)))
                {
                    burnTime = Mathf.Max(burnTime, ConfigManager.drinkSlotDefaultDuration.Value);
                }
            }

            if (burnTime <= 0f)
            {
                return 0f;
            }

            // The multiplier is applied once, after the fallbacks. Example: a drink with no burn
            // time, a 600 s effect, a 300 s default and a multiplier of 2 gives max(600, 300) × 2
            // = 1200 s.
            return burnTime * durationMultiplier;
        }

        // Food regen stacking - every food copy heals on the regen tick, scaled by its stack multiplier.
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
        [HarmonyPrefix]
        public static void UpdateFood_Prefix(
            Player __instance,
            float dt,
            bool forceUpdate,
            ref float ___m_foodRegenTimer,
            List<Player.Food> ___m_foods
        )
        {
            try
            {
                // Forced updates, such as the ones after eating or puking, are skipped, so a stat
                // recompute never triggers healing.
                if (forceUpdate || __instance == null)
                {
                    return;
                }

                // Fires only when the timer plus this frame's dt would reach ten seconds; below
                // that, vanilla keeps accumulating its timer.
                if (___m_foodRegenTimer + dt < 10f) // Must match vanilla regen tick (10s)
                {
                    return;
                }

                // Reset vanilla regen gate so vanilla doesn't double-dip and cancel our regen.
                ___m_foodRegenTimer = 0f;

                // The timer has already been reset, so an empty stomach gets no heal on this tick.
                if (___m_foods == null || ___m_foods.Count == 0)
                {
                    return;
                }

                // Each entry adds its base regen times its stack multiplier, without decay, and
                // the seen dictionary is fresh each tick. Example: two copies of a dish with regen
                // 2 and a step 1 of 0.5 heal 2 + 1 = 3 before status-effect scaling.
                float boostedRegen = 0f;
                Dictionary<string, int> seen = new Dictionary<string, int>();
                foreach (Player.Food food in ___m_foods)
                {
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                    {
                        continue;
                    }

                    int stackIndex = NextStackIndex(seen, ResolvePrefabName(food));
                    boostedRegen += food.m_item.m_shared.m_foodRegen * GetStackMultiplier(stackIndex);
                }

                if (boostedRegen <= 0f)
                {
                    return;
                }

                float mul = 1f;
                // ModifyHealthRegen scales mul starting from 1, so active status effects change
                // the heal amount.
                __instance.GetSEMan().ModifyHealthRegen(ref mul);
                __instance.Heal(boostedRegen * mul, true);
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Regen Stacking. Reason: {e}");
            }
        }

        // Sequential Food Efficiency - runs before UpdateFood, freezes decay on all but the latest stacked copy.
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
        [HarmonyPrefix]
        public static void FoodDecay_Prefix(List<Player.Food> ___m_foods)
        {
            // The snapshot lists start empty on every UpdateFood call, whatever the previous call
            // left.
            _frozenFoodEntries.Clear();
            _frozenFoodTimes.Clear();
            _frozenFoodHealth.Clear();
            _frozenFoodStamina.Clear();
            _frozenFoodEitr.Clear();

            try
            {
                // With fewer than two entries there is no duplicate to freeze.
                if (___m_foods == null || ___m_foods.Count < 2)
                {
                    return;
                }

                // The first pass records the last list index of each resolved name. Because
                // EatFood appends, that index is the most recently eaten copy.
                Dictionary<string, int> lastIndexByPrefab = new Dictionary<string, int>();

                for (int i = 0; i < ___m_foods.Count; i++)
                {
                    Player.Food food = ___m_foods[i];
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                    {
                        continue;
                    }

                    lastIndexByPrefab[ResolvePrefabName(food)] = i;
                }

                // The second pass snapshots time and stats for every other copy. Example: for the
                // list A, B, A only index 0 is frozen, while B and the later A decay normally.
                for (int i = 0; i < ___m_foods.Count; i++)
                {
                    Player.Food food = ___m_foods[i];
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                    {
                        continue;
                    }

                    if (lastIndexByPrefab.TryGetValue(ResolvePrefabName(food), out int lastIndex) && lastIndex == i)
                    {
                        continue;
                    }

                    _frozenFoodEntries.Add(food);
                    _frozenFoodTimes.Add(food.m_time);
                    _frozenFoodHealth.Add(food.m_health);
                    _frozenFoodStamina.Add(food.m_stamina);
                    _frozenFoodEitr.Add(food.m_eitr);
                }
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Sequential Food Decay (prefix). Reason: {e}");
                _frozenFoodEntries.Clear();
            }
        }

        /// <summary>
        /// Priority.First writes the snapshots back before other postfixes see the list, undoing
        /// whatever UpdateFood did to those entries this frame. The four value lists line up by
        /// index with _frozenFoodEntries.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.First)]
        public static void FoodDecay_Postfix()
        {
            try
            {
                for (int i = 0; i < _frozenFoodEntries.Count; i++)
                {
                    Player.Food food = _frozenFoodEntries[i];
                    if (food == null) continue;
                    food.m_time = _frozenFoodTimes[i];
                    food.m_health = _frozenFoodHealth[i];
                    food.m_stamina = _frozenFoodStamina[i];
                    food.m_eitr = _frozenFoodEitr[i];
                }
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Sequential Food Decay (postfix). Reason: {e}");
            }
            finally
            {
                _frozenFoodEntries.Clear();
                _frozenFoodTimes.Clear();
                _frozenFoodHealth.Clear();
                _frozenFoodStamina.Clear();
                _frozenFoodEitr.Clear();
            }
        }

        /// <summary>
        /// These are shared static buffers. The stash is live only between the GetTotalFoodValue
        /// prefix and its postfix or finalizer, and the frozen lists only between the UpdateFood
        /// prefix and postfix. All five frozen lists stay index-aligned.
        /// </summary>
        private static bool _foodsStashed;
        private static readonly List<Player.Food> _stashedFoods = new List<Player.Food>();
        private static readonly List<Player.Food> _frozenFoodEntries = new List<Player.Food>();
        private static readonly List<float> _frozenFoodTimes = new List<float>();
        private static readonly List<float> _frozenFoodHealth = new List<float>();
        private static readonly List<float> _frozenFoodStamina = new List<float>();
        private static readonly List<float> _frozenFoodEitr = new List<float>();

        // Stat-only drinks are consumed by the base game through ConsumeItem instead of EatFood,
        // so the drink slot is filled after a successful ConsumeItem call.
        private static bool IsStatOnlyDrink(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null)
            {
                return false;
            }

            // Dishes with food stats already go through EatFood.
            if (item.m_shared.m_food > 0f)
            {
                return false;
            }

            // Only items with no health value count, and only if their resolved prefab is in the
            // drink category.
            return CategoryManager.IsDrinkPrefab(ResolvePrefabName(item));
        }

        // Tasty Mead is gated by CanConsumeItem rather than CanEat; when the eat rules accept it, it may be consumed.
        [HarmonyPatch(typeof(Player), nameof(Player.CanConsumeItem))]
        [HarmonyPrefix]
        public static bool CanConsumeItem_Prefix(Player __instance, ItemDrop.ItemData item, bool checkWorldLevel, ref bool __result)
        {
            try
            {
                if (item == null || item.m_shared == null)
                {
                    return true;
                }

                // Only the consumable named MeadTasty is intercepted; every other item goes to the
                // vanilla check unchanged.
                if (ResolvePrefabName(item) != "MeadTasty"
                    || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
                {
                    return true;
                }

                // An item below the world level, when that check is requested, is left to vanilla
                // to decide.
                if (checkWorldLevel && Game.m_worldLevel > 0 && item.m_worldLevel < Game.m_worldLevel)
                {
                    return true;
                }

                // A rejection by the eat rules hands control back to vanilla instead of forcing
                // false; only acceptance overrides vanilla's result.
                if (!CanAddFood(__instance.GetFoods(), item, out _))
                {
                    return true;
                }

                __result = true;
                return false;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Tasty Mead Stacking (CanConsumeItem). Reason: {e}");
                return true;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
        [HarmonyPostfix]
        public static void ConsumeItem_Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
        {
            try
            {
                // This runs only after vanilla has consumed the item successfully.
                if (!__result || !IsStatOnlyDrink(item))
                {
                    return;
                }

                // The recheck means a full drink slot leaves the consumed drink without an entry,
                // and EatFood's block message is never shown for it.
                if (!CanAddFood(__instance.GetFoods(), item, out _))
                {
                    return;
                }

                // Drive the slot through the same mod eat path as food dishes.
                __instance.EatFood(item);
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Drink Slot (ConsumeItem). Reason: {e}");
            }
        }

        // Puking empties the whole stomach instead of removing a single food.
        [HarmonyPatch(typeof(Player), nameof(Player.RemoveOneFood))]
        [HarmonyPrefix]
        public static bool RemoveOneFood_Prefix(Player __instance, ref List<Player.Food> ___m_foods, ref bool __result)
        {
            try
            {
                // Returning false skips vanilla. __result is false when the stomach was already
                // empty, because nothing was removed.
                if (___m_foods == null || ___m_foods.Count == 0)
                {
                    __result = false;
                    return false;
                }

                ___m_foods.Clear();
                // A forced UpdateFood recomputes health, stamina and eitr at once;
                // UpdateFood_Prefix skips forced calls, so no heal follows.
                __instance.UpdateFood(0f, true);

                __result = true;
                return false;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Puke Clears Stomach. Reason: {e}");
                return true;
            }
        }

    }
}
