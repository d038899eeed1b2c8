/*
 * Replaces the game's food rules so the stomach holds up to four distinct foods plus one drink,
 * and each food can stack up to a configured count with diminishing returns. CanEat, EatFood and
 * the consume hooks all share CanAddFood, and each new entry stores the item's raw stats. To
 * rebuild totals, a prefix hides the food list from the game's own summing, and a postfix or
 * finalizer restores it. The postfix then adds decayed, stack-scaled values from
 * ComputeContribution. UpdateFood is wrapped twice: one prefix heals with the summed regen of all
 * entries, and the other snapshots older duplicate entries so that its postfix can undo their
 * decay.
 */
using System.Collections.Generic;
using Fatty.Compat;
using Fatty.Configuration;
using HarmonyLib;
using UnityEngine;
using Fatty.Progression;
using Fatty.Regen;
using Fatty.Synergies;

namespace Fatty.Patches
{
    [HarmonyPatch]
    public static class PlayerPatches
    {

        /// <summary>
        /// Counts distinct non-drink prefab names, not entries, so a repeat of a food already eaten
        /// never uses a new slot.
        /// </summary>
        private const int MaxFoodSlots = 4;
        /// <summary>
        /// Number of distinct drink names allowed at once.
        /// </summary>
        private const int MaxDrinkSlots = 1;
        /// <summary>
        /// How many distinct foods, counted by first appearance in the list, feed the stable
        /// stamina and eitr totals passed to RegenScaling.
        /// </summary>
        private const int VanillaFoodSlots = 3;
        /// <summary>
        /// Seconds of unscaled time before the same blocked item and reason are logged again.
        /// </summary>
        private const float BlockLogCooldown = 5f;
        /// <summary>
        /// Keyed by prefab name plus reason, and an entry is kept for every pair ever blocked.
        /// </summary>
        private static readonly Dictionary<string, float> _lastBlockLog = new Dictionary<string, float>();
        /// <summary>
        /// Set only while the prefix has emptied the game's food list and the copy in _stashedFoods
        /// is still owed back. RestoreFoods clears it first, so the list is put back once.
        /// </summary>
        private static bool _foodsStashed;
        private static readonly List<Player.Food> _stashedFoods = new List<Player.Food>();
        /// <summary>
        /// Five parallel lists filled by FoodDecay_Prefix and read by index in FoodDecay_Postfix;
        /// element i of each value list belongs to _frozenFoodEntries[i].
        /// </summary>
        private static readonly List<Player.Food> _frozenFoodEntries = new List<Player.Food>();
        private static readonly List<float> _frozenFoodTimes = new List<float>();
        private static readonly List<float> _frozenFoodHealth = new List<float>();
        private static readonly List<float> _frozenFoodStamina = new List<float>();
        private static readonly List<float> _frozenFoodEitr = new List<float>();

        /// <summary>
        /// Returns true when the item may take or join a slot, leaving blockMessage null. On false
        /// the message may tell the player why, and it stays null when the item or its shared data
        /// is missing. Entries are grouped by resolved prefab name, so the same food stacks
        /// wherever it sits in the list. Example with maxFoodStacks 2: two CookedMeat entries give
        /// sameFoodCount 2 and block a third, while one entry passes with no slot check.
        /// </summary>
        public static bool CanAddFood(List<Player.Food> foods, ItemDrop.ItemData item, out string blockMessage)
        {
            blockMessage = null;
            if (item == null || item.m_shared == null)
                return false;

            // Resolved the same way as existing entries, so a new item and a stored one compare
            // equal.
            string prefabName = ResolvePrefabName(item, null);
            bool isDrink = CategoryManager.IsDrinkPrefab(prefabName);

            int sameFoodCount = 0;
            HashSet<string> foodTypes = new HashSet<string>();
            HashSet<string> drinkTypes = new HashSet<string>();
            if (foods != null)
            {
                foreach (Player.Food food in foods)
                {
                    // Broken entries are ignored and count toward no limit.
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                        continue;

                    string existingName = ResolvePrefabName(food);
                    if (existingName == prefabName)
                        sameFoodCount++;

                    if (CategoryManager.IsDrinkPrefab(existingName))
                        drinkTypes.Add(existingName);
                    else
                        foodTypes.Add(existingName);
                }
            }

            // A config value of zero or below is read as one stack.
            int maxStacks = Mathf.Max(1, ConfigManager.maxFoodStacks.Value);
            if (sameFoodCount >= maxStacks)
            {
                blockMessage = "You cannot eat any more of this right now!";
                LogBlock(prefabName, isDrink, sameFoodCount, maxStacks, foodTypes.Count, drinkTypes.Count, blockMessage);
                return false;
            }

            // Slot limits apply only to a name not yet present. A further stack of a present name
            // is limited by maxStacks alone, so a fifth distinct food is refused when four food
            // names are present.
            if (sameFoodCount == 0)
            {
                if (isDrink && drinkTypes.Count >= MaxDrinkSlots)
                {
                    blockMessage = "Drink slot is full!";
                    LogBlock(prefabName, isDrink, sameFoodCount, maxStacks, foodTypes.Count, drinkTypes.Count, blockMessage);
                    return false;
                }

                if (!isDrink && foodTypes.Count >= MaxFoodSlots)
                {
                    blockMessage = "Food slots are full!";
                    LogBlock(prefabName, isDrink, sameFoodCount, maxStacks, foodTypes.Count, drinkTypes.Count, blockMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes one info line per blocked attempt, throttled per item and reason.
        /// Time.unscaledTime keeps the cooldown running while the game's time scale is changed or
        /// paused.
        /// </summary>
        private static void LogBlock(string prefabName, bool isDrink, int sameFood, int maxStacks, int foodTypeCount, int drinkTypeCount, string reason)
        {
            string key = prefabName + "|" + reason;
            float now = Time.unscaledTime;
            float last;
            if (_lastBlockLog.TryGetValue(key, out last) && now - last < BlockLogCooldown)
                return;

            _lastBlockLog[key] = now;
            FattyPlugin.Instance.Log.LogInfo(
                "[Fatty] Blocked eating '" + prefabName +
                "' (category=" + (isDrink ? "Drink" : "Food") +
                ", sameFood=" + sameFood + "/" + maxStacks +
                ", foodTypes=" + foodTypeCount + "/" + MaxFoodSlots +
                ", drinkTypes=" + drinkTypeCount + "/" + MaxDrinkSlots +
                "): " + reason);
        }




        /// <summary>
        /// Picks a stable name for matching stacks, trying in order: the drop prefab name, then a
        /// saved name unless it starts with '$', then the prefab CategoryManager maps from the
        /// in-game name, then the raw in-game name, the saved name, or an empty string. It never
        /// returns null.
        /// </summary>
        public static string ResolvePrefabName(ItemDrop.ItemData item, string savedName = null)
        {
            if (item != null && item.m_dropPrefab != null && !string.IsNullOrEmpty(item.m_dropPrefab.name))
                return item.m_dropPrefab.name;

            // Saved names beginning with '$' are localization tokens, not prefab names, so they go
            // through the lookup below.
            if (!string.IsNullOrEmpty(savedName) && !IsLocalizationToken(savedName))
                return savedName;

            string inGameName = item?.m_shared?.m_name;
            if (!string.IsNullOrEmpty(inGameName))
            {
                string resolved = CategoryManager.GetPrefabNameForInGameName(inGameName);
                if (!string.IsNullOrEmpty(resolved))
                    return resolved;
            }

            return inGameName ?? savedName ?? string.Empty;
        }

        /// <summary>
        /// Uses the entry's stored m_name as the saved name, so an entry whose item has no drop
        /// prefab still resolves to the name it was eaten under. A null entry gives an empty
        /// string.
        /// </summary>
        public static string ResolvePrefabName(Player.Food food)
        {
            if (food == null)
                return string.Empty;

            return ResolvePrefabName(food.m_item, food.m_name);
        }

        private static bool IsLocalizationToken(string s)
        {
            // The length check comes before indexing, so an empty string is simply not a token.
            return s.Length > 0 && s[0] == '$';
        }

        /// <summary>
        /// Maps an entry's rank among equal foods to its share: rank 0 gives 1.0, ranks 1 and 2
        /// read their own config steps, and rank 3 and above all use step 3.
        /// </summary>
        private static float GetStackMultiplier(int stackIndex)
        {
            if (stackIndex <= 0)
                return 1.0f;
            if (stackIndex == 1)
                return ConfigManager.stackDiminishingReturnStep1.Value;
            if (stackIndex == 2)
                return ConfigManager.stackDiminishingReturnStep2.Value;

            return ConfigManager.stackDiminishingReturnStep3.Value;
        }

        /* Per-food counter shared by the stacking pass; keeps proportional effects in sync with eat rank. */
        private static int NextStackIndex(Dictionary<string, int> seen, string prefabName)
        {
            int index;
            // The first call for a name returns 0, the next returns 1, and so on. A fresh
            // dictionary per pass makes the ranks follow list order.
            index = seen.TryGetValue(prefabName, out index) ? index : 0;
            seen[prefabName] = index + 1;
            return index;
        }
        /// <summary>
        /// Per-entry result of one stacking pass: the entry, its resolved name, its rank and rank
        /// multiplier, the decay factor, the scaled burn time, and the three stat amounts after
        /// every factor.
        /// </summary>
        internal struct FoodContribution
        {
            public Player.Food Food;
            public string Name;
            public int StackIndex;
            public float Multiplier;
            public float DecayFactor;
            public float BurnTime;
            public float Hp;
            public float Stamina;
            public float Eitr;
        }

        /// <summary>
        /// Requires food.m_item.m_shared to be non-null, and callers skip other entries first.
        /// Calls must go in list order with one shared seen dictionary, because each call advances
        /// that name's rank.
        /// </summary>
        internal static FoodContribution ComputeContribution(
            Player.Food food,
            Dictionary<string, int> seen,
            bool noDecay,
            float durationMultiplier,
            float hpBenefit,
            float staminaBenefit,
            float eitrBenefit)
        {
            ItemDrop.ItemData.SharedData shared = food.m_item.m_shared;
            string name = ResolvePrefabName(food);
            int stackIndex = NextStackIndex(seen, name);
            float multiplier = GetStackMultiplier(stackIndex);
            // Uses the current duration multiplier, as EatFood_Prefix did when it set m_time, so
            // the ratio starts at 1 if the multiplier has not changed since eating.
            float burnTime = GetBurnTime(food.m_item, durationMultiplier);

            float decayFactor = 1.0f;
            // The decay factor is the remaining fraction of time raised to 0.3, which keeps most
            // of the value until late. Example: burn time 1800 and m_time 900 give 0.5^0.3, about
            // 0.81. With m_food 50, multiplier 0.5 and hpBenefit 1, Hp comes to about 20.3. A burn
            // time of zero gives factor 0 and no stats unless noDecay is on.
            if (!noDecay)
            {
                decayFactor = burnTime > 0f
                    ? Mathf.Pow(Mathf.Clamp01(food.m_time / burnTime), 0.3f)
                    : 0f;
            }

            return new FoodContribution
            {
                Food = food,
                Name = name,
                StackIndex = stackIndex,
                Multiplier = multiplier,
                DecayFactor = decayFactor,
                BurnTime = burnTime,
                Hp = shared.m_food * decayFactor * multiplier * hpBenefit,
                Stamina = shared.m_foodStamina * decayFactor * multiplier * staminaBenefit,
                Eitr = shared.m_foodEitr * decayFactor * multiplier * eitrBenefit
            };
        }

        /// <summary>
        /// Returning false skips the game's CanEat and hands back this result. On an exception the
        /// game's method runs instead, so a failure falls back to the game's own rules.
        /// </summary>
        [HarmonyPatch(typeof(Player), "CanEat")]
        [HarmonyPrefix]
        public static bool CanEat_Prefix(Player __instance, ItemDrop.ItemData item, bool showMessages, ref bool __result)
        {
            string blockMessage = null;
            try
            {
                if (item == null || item.m_shared == null)
                    return true;

                bool allow = CanAddFood(__instance.GetFoods(), item, out blockMessage);
                // The message is shown only when the caller asked for messages.
                if (!allow && showMessages && !string.IsNullOrEmpty(blockMessage))
                    __instance.Message(MessageHud.MessageType.Center, blockMessage);

                __result = allow;
                return false;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Eat Rules (CanEat). Reason: " + e);
                return true;
            }
        }

        /// <summary>
        /// Takes over eating: it checks CanAddFood, adds one entry to the game's food list and
        /// reports success. It skips the game's method except when the item lacks shared data or an
        /// exception occurs. Unlike CanEat_Prefix, it shows a block message regardless of any
        /// caller flag.
        /// </summary>
        [HarmonyPatch(typeof(Player), "EatFood")]
        [HarmonyPrefix]
        public static bool EatFood_Prefix(Player __instance, ItemDrop.ItemData item, ref List<Player.Food> ___m_foods, ref bool __result)
        {
            string blockMessage = null;
            try
            {
                if (item == null || item.m_shared == null)
                    return true;

                if (!CanAddFood(___m_foods, item, out blockMessage))
                {
                    if (!string.IsNullOrEmpty(blockMessage))
                        __instance.Message(MessageHud.MessageType.Center, blockMessage);
                    __result = false;
                    return false;
                }

                float durationMultiplier = FoodDuration.GetMultiplier();
                float burnTime = GetBurnTime(item, durationMultiplier);
                // An item with no burn time, no status-effect duration and no drink default is
                // reported as eaten but gets no entry, so it never holds a slot.
                if (burnTime <= 0f)
                {
                    if (ConfigManager.debugMode.Value)
                        FattyPlugin.Instance.Log.LogInfo(
                            "[Fatty Debug] '" + ResolvePrefabName(item) +
                            "' has no food burn time and no status-effect duration; not taking a slot.");
                    __result = true;
                    return false;
                }

                // The entry keeps the item's raw stats, and GetTotalFoodValue_Postfix applies
                // decay, stacking and benefit multipliers later. m_time starts at the full scaled
                // burn time.
                Player.Food food = new Player.Food
                {
                    m_name = ResolvePrefabName(item),
                    m_item = item,
                    m_time = burnTime,
                    m_health = item.m_shared.m_food,
                    m_stamina = item.m_shared.m_foodStamina,
                    m_eitr = item.m_shared.m_foodEitr
                };

                ___m_foods.Add(food);

                // Lists each positive stat followed by its localization token.
                string message = "";
                if (item.m_shared.m_food > 0)
                    message += " +" + item.m_shared.m_food + " $item_food_health ";
                if (item.m_shared.m_foodStamina > 0)
                    message += " +" + item.m_shared.m_foodStamina + " $item_food_stamina ";
                if (item.m_shared.m_foodEitr > 0)
                    message += " +" + item.m_shared.m_foodEitr + " $item_food_eitr ";
                if (!string.IsNullOrWhiteSpace(message))
                    __instance.Message(MessageHud.MessageType.Center, message);

                // Both trackers are keyed through the resolved prefab name, with milestones taking
                // its category.
                FoodMilestones.RecordEaten(__instance, CategoryManager.GetCategoryForPrefab(food.m_name));
                FoodLifetimeLog.RecordEaten(__instance, food.m_name);

                // Because forceUpdate is true, UpdateFood_Prefix returns at once, so eating never
                // triggers a regen heal by itself.
                __instance.UpdateFood(0f, true);

                if (ConfigManager.debugMode.Value)
                {
                    FattyPlugin.Instance.Log.LogInfo(
                        "[Fatty Debug] Ate '" + food.m_name + "'. Total slots used: " + ___m_foods.Count);
                }

                __result = true;
                return false;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Eat Handling (EatFood). Reason: " + e);
                return true;
            }
        }




        /// <summary>
        /// Runs after other prefixes and moves every entry into _stashedFoods, leaving the game's
        /// list empty while the game's method sums it. It skips an empty list and does nothing
        /// while a stash is outstanding, so a stash is never overwritten before it is restored.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Last)]
        public static void GetTotalFoodValue_Prefix(List<Player.Food> ___m_foods)
        {
            try
            {
                if (_foodsStashed || ___m_foods == null || ___m_foods.Count == 0)
                    return;

                _stashedFoods.Clear();
                _stashedFoods.AddRange(___m_foods);
                ___m_foods.Clear();
                _foodsStashed = true;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Food Totals (stash). Reason: " + e);
            }
        }

        /// <summary>
        /// Runs first among postfixes and restores the entries. It then adds this mod's totals on
        /// top of what the game's method produced from the empty list. Each entry adds its decayed,
        /// rank-scaled, benefit-scaled stats plus any drink max-health bonus, and milestone eitr is
        /// added once at the end.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.First)]
        public static void GetTotalFoodValue_Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr, List<Player.Food> ___m_foods)
        {
            /* Restores the foods stashed by the prefix before summing them. */
            RestoreFoods(___m_foods);

            try
            {
                if (___m_foods == null)
                    return;

                // Stable totals start from the values the game returned and then add only raw food
                // stats times decay, with no stacking or benefit multipliers.
                float stableStamina = stamina;
                float stableEitr = eitr;

                bool noDecay = ConfigManager.noFoodDecay.Value;
                float durationMultiplier = FoodDuration.GetMultiplier();
                float hpBenefit = FoodDuration.GetHealthBenefit();
                float staminaBenefit = FoodDuration.GetStaminaBenefit();
                float eitrBenefit = FoodDuration.GetEitrBenefit();

                float totalHpBonus = 0f;
                float totalStaminaBonus = 0f;
                float totalEitrBonus = 0f;

                Dictionary<string, int> seen = new Dictionary<string, int>();
                int consideredCount = 0;
                foreach (Player.Food food in ___m_foods)
                {
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                        continue;

                    ItemDrop.ItemData.SharedData shared = food.m_item.m_shared;
                    FoodContribution c = ComputeContribution(food, seen, noDecay, durationMultiplier, hpBenefit, staminaBenefit, eitrBenefit);
                    if (c.StackIndex == 0)
                        consideredCount++;

                    totalHpBonus += c.Hp;
                    totalStaminaBonus += c.Stamina;
                    totalEitrBonus += c.Eitr;

                    // Called for every entry with its rank multiplier, so repeated drinks add
                    // smaller bonuses.
                    totalHpBonus += DrinkBuffs.GetMaxHealthBonus(c.Name, c.Multiplier);

                    // Only the first entry of each name counts, and only for the first three names
                    // in list order. Example: entries A, A, B, C, D give stable stamina from the
                    // first A, B and C; the second A has rank 1 and D is the fourth name.
                    if (c.StackIndex == 0 && consideredCount <= VanillaFoodSlots)
                    {
                        stableStamina += shared.m_foodStamina * c.DecayFactor;
                        stableEitr += shared.m_foodEitr * c.DecayFactor;
                    }
                }

                hp += totalHpBonus;
                stamina += totalStaminaBonus;
                eitr += totalEitrBonus;
                eitr += FoodMilestones.GetEitrBonus(__instance);

                // Receives both the full totals and the stable totals after all bonuses are added.
                RegenScaling.Apply(__instance, stamina, stableStamina, eitr, stableEitr);
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Food Totals (GetTotalFoodValue). Reason: " + e);
            }
        }

        /// <summary>
        /// Harmony runs finalizers on normal and exception exits alike. After a normal exit the
        /// postfix has already cleared the flag, so this call does nothing.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        [HarmonyFinalizer]
        public static void GetTotalFoodValue_Finalizer(List<Player.Food> ___m_foods)
        {
            /* Exception exit: no postfix ran, so restore here. */
            RestoreFoods(___m_foods);
        }

        /// <summary>
        /// Clears the given list, puts the stashed entries back, and always empties the stash. The
        /// flag is cleared before anything that can throw, so a failed restore is not retried later
        /// with stale data.
        /// </summary>
        private static void RestoreFoods(List<Player.Food> foods)
        {
            /* Compensates the prefix clear exactly once per outstanding stash. */
            if (!_foodsStashed)
                return;
            _foodsStashed = false;

            try
            {
                if (foods == null)
                    return;
                foods.Clear();
                foods.AddRange(_stashedFoods);
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Food Totals (restore). Reason: " + e);
            }
            finally
            {
                _stashedFoods.Clear();
            }
        }

        /// <summary>
        /// Returns seconds of duration scaled by durationMultiplier, or 0 when the item has no
        /// usable duration. It tries the food burn time first, then the consume status effect's
        /// m_ttl, and gives drinks at least drinkSlotDefaultDuration. Example: burn time 0, m_ttl
        /// 600, default 900 and multiplier 1.5 give 900 times 1.5, which is 1350. A positive burn
        /// time skips the status effect entirely.
        /// </summary>
        private static float GetBurnTime(ItemDrop.ItemData item, float durationMultiplier)
        {
            ItemDrop.ItemData.SharedData shared = item?.m_shared;
            if (shared == null)
                return 0f;

            float burnTime = shared.m_foodBurnTime;
            if (burnTime <= 0f)
            {
                var seStatus = shared.m_consumeStatusEffect;
                if (seStatus != null)
                    burnTime = seStatus.m_ttl;

                string itemName = ResolvePrefabName(item);
                if (CategoryManager.IsDrinkPrefab(itemName))
                {
                    burnTime = Mathf.Max(burnTime, ConfigManager.drinkSlotDefaultDuration.Value);
                }
            }

            if (burnTime <= 0f)
                return 0f;

            return burnTime * durationMultiplier;
        }

        /// <summary>
        /// Heals once per ten-second interval, using regen summed across all entries. It never
        /// returns false, so the game's UpdateFood still runs afterward. It does nothing on forced
        /// updates such as those from EatFood_Prefix and RemoveOneFood_Prefix.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdateFood")]
        [HarmonyPrefix]
        public static void UpdateFood_Prefix(Player __instance, float dt, bool forceUpdate,
                ref float ___m_foodRegenTimer, List<Player.Food> ___m_foods)
        {
            try
            {
                if (forceUpdate || __instance == null)
                    return;

                /* Vanilla runs stomach regen only at m_foodRegenInterval (10 s). */
                if (___m_foodRegenTimer + dt < 10f)
                    return;
                // Zeroing restarts the ten-second count from this call; below the threshold the
                // timer is left untouched here.
                ___m_foodRegenTimer = 0f;

                if (___m_foods == null || ___m_foods.Count == 0)
                    return;

                /* Vanilla adds only the highest foodRegen; sum it with same-food decay so eating one food stacks regen. */
                float totalRegen = 0f;
                Dictionary<string, int> seen = new Dictionary<string, int>();
                foreach (Player.Food food in ___m_foods)
                {
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                        continue;

                    int stackIndex = NextStackIndex(seen, ResolvePrefabName(food));
                    // Example: two entries of a food with regen 4 and step 1 of 0.5, plus one
                    // other food with regen 2, give 4 + 2 + 2, which is 8 before the modifier.
                    totalRegen += food.m_item.m_shared.m_foodRegen * GetStackMultiplier(stackIndex);
                }

                if (totalRegen <= 0f)
                    return;

                /* Mirror vanilla's HealthRegen gate and regen-rate-modifier scaling. */
                float regenMul = 1f;
                // The player's status effects adjust the multiplier, which starts at 1, before the
                // heal is applied.
                __instance.GetSEMan().ModifyHealthRegen(ref regenMul);
                __instance.Heal(totalRegen * regenMul, showText: true);
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Food Regen Stacking. Reason: " + e);
            }
        }
        /// <summary>
        /// Paired with FoodDecay_Postfix: this prefix snapshots the time and stats of every entry
        /// that is not the last of its name, and the postfix writes them back, so only the newest
        /// copy of a stacked food wears down. Example: A, B, A gives lastIndex A=2 and B=1, so only
        /// the entry at index 0 is frozen. Lists with fewer than two entries freeze nothing.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdateFood")]
        [HarmonyPrefix]
        public static void FoodDecay_Prefix(List<Player.Food> ___m_foods)
        {
            /* Stock decays every stacked food (equal-name pair); freeze all but the most recently eaten. */
            _frozenFoodEntries.Clear();
            _frozenFoodTimes.Clear();
            _frozenFoodHealth.Clear();
            _frozenFoodStamina.Clear();
            _frozenFoodEitr.Clear();
            try
            {
                if (___m_foods == null || ___m_foods.Count < 2)
                    return;

                /* Last index per name is the instance that keeps decaying. */
                Dictionary<string, int> lastIndex = new Dictionary<string, int>();
                for (int i = 0; i < ___m_foods.Count; i++)
                {
                    Player.Food food = ___m_foods[i];
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                        continue;
                    lastIndex[ResolvePrefabName(food)] = i;
                }

                for (int i = 0; i < ___m_foods.Count; i++)
                {
                    Player.Food food = ___m_foods[i];
                    if (food == null || food.m_item == null || food.m_item.m_shared == null)
                        continue;

                    int stackable;
                    if (!lastIndex.TryGetValue(ResolvePrefabName(food), out stackable) || stackable != i)
                    {
                        _frozenFoodEntries.Add(food);
                        _frozenFoodTimes.Add(food.m_time);
                        _frozenFoodHealth.Add(food.m_health);
                        _frozenFoodStamina.Add(food.m_stamina);
                        _frozenFoodEitr.Add(food.m_eitr);
                    }
                }
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Sequential Food Decay (prefix). Reason: " + e);
                // Only the entry list is cleared on failure. The postfix loops over that count, so
                // it restores nothing, and its finally block clears the rest.
                _frozenFoodEntries.Clear();
            }
        }

        /// <summary>
        /// Reads the parallel lists by shared index and writes each snapshot back onto its entry,
        /// undoing what the game's UpdateFood changed for those entries in this call. The finally
        /// block empties every list, so a snapshot is applied at most once.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdateFood")]
        [HarmonyPostfix]
        public static void FoodDecay_Postfix()
        {
            try
            {
                for (int i = 0; i < _frozenFoodEntries.Count; i++)
                {
                    Player.Food food = _frozenFoodEntries[i];
                    if (food == null)
                        continue;

                    food.m_time = _frozenFoodTimes[i];
                    food.m_health = _frozenFoodHealth[i];
                    food.m_stamina = _frozenFoodStamina[i];
                    food.m_eitr = _frozenFoodEitr[i];
                }
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Sequential Food Decay (postfix). Reason: " + e);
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
        /// True for a drink prefab that gives no health. Such drinks get their slot through
        /// ConsumeItem_Postfix.
        /// </summary>
        private static bool IsStatOnlyDrink(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null)
                return false;
            if (item.m_shared.m_food > 0f)
                return false;

            return CategoryManager.IsDrinkPrefab(ResolvePrefabName(item));
        }

        /// <summary>
        /// Acts only on the item named MeadTasty. When it is a consumable at an accepted world
        /// level and CanAddFood allows it, the game's check is skipped and the item is reported as
        /// consumable. In every other case, including a block, the game's method decides.
        /// </summary>
        [HarmonyPatch(typeof(Player), "CanConsumeItem")]
        [HarmonyPrefix]
        public static bool CanConsumeItem_Prefix(Player __instance, ItemDrop.ItemData item, bool checkWorldLevel, ref bool __result)
        {
            try
            {
                if (item == null || item.m_shared == null)
                    return true;

                if (ResolvePrefabName(item) != "MeadTasty")
                    return true;

                if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
                    return true;

                // An item below the current world level is left for the game's method to judge.
                if (checkWorldLevel && Game.m_worldLevel > 0 && item.m_worldLevel < Game.m_worldLevel)
                    return true;

                if (!CanAddFood(__instance.GetFoods(), item, out _))
                    return true;

                __result = true;
                return false;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Tasty Mead Stacking (CanConsumeItem). Reason: " + e);
                return true;
            }
        }

        /// <summary>
        /// After the game consumes a stat-only drink, this calls EatFood so that EatFood_Prefix
        /// gives it a drink slot. Checking CanAddFood first keeps a full slot or stack limit from
        /// making EatFood_Prefix show a block message for a drink already consumed.
        /// </summary>
        [HarmonyPatch(typeof(Player), "ConsumeItem")]
        [HarmonyPostfix]
        public static void ConsumeItem_Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
        {
            try
            {
                if (!__result || !IsStatOnlyDrink(item))
                    return;

                string blockMessage;
                if (!CanAddFood(__instance.GetFoods(), item, out blockMessage))
                    return;

                __instance.EatFood(item);
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Drink Slot (ConsumeItem). Reason: " + e);
            }
        }
        /// <summary>
        /// Replaces removing one food with emptying the whole list and then forcing a food update.
        /// An empty or null list reports false without running the game's method, and on an
        /// exception the game's method runs instead.
        /// </summary>
        [HarmonyPatch(typeof(Player), "RemoveOneFood")]
        [HarmonyPrefix]
        public static bool RemoveOneFood_Prefix(Player __instance, ref List<Player.Food> ___m_foods, ref bool __result)
        {
            try
            {
                if (___m_foods == null || ___m_foods.Count == 0)
                {
                    __result = false;
                    return false;
                }

                ___m_foods.Clear();
                __instance.UpdateFood(0, true);
                __result = true;
                return false;
            }
            catch (System.Exception e)
            {
                FattyPlugin.Instance.Log.LogError(
                    "Fatty Mod: Feature Lost - Puke Clears Stomach. Reason: " + e);
                return true;
            }
        }
    }
}
