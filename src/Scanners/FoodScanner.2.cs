namespace Fatty.Scanners
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using HarmonyLib;
    using System.Text.RegularExpressions;
    using UnityEngine;
    using Fatty.Configuration;

    /// <summary>
    /// Scans ObjectDB for food items once it is populated and classifies them by their values,
    /// drink effects and name words. The scan runs in a coroutine so the work is spread across frames.
    /// </summary>
    [HarmonyPatch]
    public static class FoodScanner
    {
        private static bool _hasScanned = false;
        private const int ItemsPerFrame = 100;

        /// <summary>Break a name into letter-tokens (camelCase/Valheim prefabs).</summary>
        private static readonly Regex WordSplitter = new Regex(@"[A-Z]?[a-z0-9]+|[A-Z0-9]+(?![a-z])", RegexOptions.Compiled);

        /// <summary>Word fragments that mark a food as a <em>drink</em> rather than a meal.</summary>
        private static readonly HashSet<string> DrinkWords = new HashSet<string>
        {
            "tea", "coffee", "mead", "ale", "drink", "meadnog", "alenog", "shake", "smoothie", "shroomshake",
            "beer", "brew", "booze", "perry", "blaand", "nog", "cider", "juice", "infusion", "wine", "mjod",
            "grog", "elixir", "tonic", "draught", "wort"
        };

        /// <summary>
        /// Fragments that indicate meat.
        /// </summary>
        private static readonly HashSet<string> MeatWords = new HashSet<string>
        {
            "meat", "steak", "pork", "sausage", "sausages", "meatbug", "boar", "deer", "wolf", "lox", "neck",
            "serpent", "troll", "bear", "hare", "chicken", "seeker", "asksvin", "volture", "bonemaw", "drake",
            "kraken", "ham", "jerky", "salami", "bacon", "entrails", "heart", "morgen", "ulv", "hakarl", "tentacle"
        };

        private static readonly HashSet<string> SweetWords = new HashSet<string>
        {
            "berry", "berries", "cake", "sweet", "honey", "vineberry", "cookies", "cookie", "jam", "pie", "krem", "candy", "fruit"
        };

        private static readonly HashSet<string> FishWords = new HashSet<string>
        {
            "fish", "salmon", "magmafish", "perch", "pike", "trout", "herring", "lutefisk", "rakfisk",
            "stockfish", "gravlaks", "puffers", "grouper", "tetra", "hafgufa"
        };

        private static readonly HashSet<string> VegetableWords = new HashSet<string>
        {
            "turnip", "carrot", "onion", "mushroom", "shroom", "magecap", "vegetable", "veggies", "greens",
            "root", "roots", "barley", "flax", "seed", "seeds", "salad", "cabbage", "leek", "herb", "herbal",
            "bread", "porridge", "dumplings", "omelette", "potato", "pickled", "sap"
        };


        /// <summary>
        /// Drink prefabs with a fixed diet, checked before the effect-based classification.
        /// </summary>
        private static readonly Dictionary<string, string> KnownDrinkDiets = new Dictionary<string, string>
        {
            { "MeadTasty", "Sweet" }
        };

        /// <summary>
        /// Adds the lowercased word tokens of <paramref name="s"/> to <paramref name="into"/>.
        /// </summary>
        static void AddWords(string s, HashSet<string> into)
        {
            if (string.IsNullOrEmpty(s)) return;
            foreach (Match m in WordSplitter.Matches(s))
                into.Add(m.Value.ToLowerInvariant());
        }

        /// <summary>
        /// Early food-data scan: starts the <see cref="ScanRoutine"/> from ZNetScene.Awake unless a
        /// scan has already run.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPostfix]
        public static void ZNetScene_Awake_Postfix(ZNetScene __instance)
        {
            try
            {
                if (_hasScanned || __instance == null) return;
                __instance.StartCoroutine(ScanRoutine());
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Dynamic Food Scanner (start). Reason: {ex}");
            }
        }

        /// <summary>On spawn: updates food milestones, then starts the scan if it has not run yet.</summary>
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        [HarmonyPostfix]
        public static void Player_OnSpawned_Postfix(Player __instance)
        {
            try
            {
                Progression.FoodMilestones.OnSpawned(__instance);
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Milestones (spawn). Reason: {ex}");
            }

            try
            {
                if (_hasScanned || __instance == null) return;
                __instance.StartCoroutine(ScanRoutine());
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Dynamic Food Scanner (spawn). Reason: {ex}");
            }
        }

        /// <summary>
        /// The scan body: processes ObjectDB items, yielding every <see cref="ItemsPerFrame"/> items,
        /// then saves the food data if anything changed.
        /// </summary>
        private static IEnumerator ScanRoutine()
        {
            if (_hasScanned) yield break;
            _hasScanned = true;
            List<GameObject> itemsSnapshot = null;
            bool setupOk = false;

            // Setup and the ObjectDB snapshot happen inside try/catch; the yielding scan loop runs
            // outside it.
            try
            {
                FattyPlugin.Instance.Log.LogInfo("Scanning ObjectDB for custom food items...");

                ObjectDB db = ObjectDB.instance;
                if (db == null || db.m_items == null || db.m_items.Count == 0)
                {
                    FattyPlugin.Instance.Log.LogInfo(
                        "Fatty: ObjectDB not populated yet; deferring food scan until player spawn.");
                    _hasScanned = false;
                    // setupOk stays false, so the scan part below is skipped
                }
                else
                {
                    // Make sure the base categories exist before any item is classified.
                    CategoryManager.EnsureBaseCategories();
                    Integrations.MapHardcodedIntegrations(CategoryManager.Categories);

                    itemsSnapshot = new List<GameObject>(db.m_items);
                    setupOk = true;
                }
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Dynamic Food Scanner (setup). Reason: {ex}");
                _hasScanned = false;
            }

            if (setupOk)
            {
                if (itemsSnapshot == null) yield break;
                bool categoryUpdated = false;
                int processed = 0;
                int foodFound = 0;

                foreach (GameObject item in itemsSnapshot)
                {
                    try
                    {
                        if (ProcessItem(item, ref foodFound))
                            categoryUpdated = true;
                    }
                    catch (Exception ex)
                    {
                        FattyPlugin.Instance.Log.LogError($"Fatty Mod: Skipped a food item during scan. Reason: {ex}");
                    }

                    if (++processed % ItemsPerFrame == 0)
                        yield return null;
                }

                // A reclassification migration recomputes every entry's category, so save
                // whenever it was requested even if no category changed.
                bool migrating = CategoryManager.NeedsReclassify;

                if (categoryUpdated || migrating)
                {
                    // Report the save on its own so a disk error doesn't masquerade as the scan failing.
                    try { CategoryManager.Save(); }
                    catch (Exception ex)
                    { FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Data Save. Reason: {ex}"); }
                }
                // Reclassification is done for this scan.
                CategoryManager.NeedsReclassify = false;

                // Reset the one-shot rebuild request and report it.
                bool rebuildRequested = ConfigManager.rebuildFoodData.Value;
                if (rebuildRequested)
                    ConfigManager.rebuildFoodData.Value = false;

                string saveNote = (categoryUpdated || migrating) ? "data saved" : "no change";
                string rebuildNote = rebuildRequested
                    ? ", rebuilt on request"
                    : (migrating ? ", migrated to new categories" : string.Empty);
                FattyPlugin.Instance.Log.LogInfo(
                    $"Fatty food scan complete: {foodFound} food item(s) catalogued ({saveNote}{rebuildNote}).");
            }
        }

        /// <summary>Process one ObjectDB item: catalogue and classify it. Returns true if its stored data changed category or drink state, or it is new.</summary>
        private static bool ProcessItem(GameObject item, ref int foodFound)
        {
            if (item == null) return false;
            ItemDrop itemDrop = item.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null) return false;

            ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
            bool isFood = shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f;
            bool isConsumable = shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable;
            if (!isFood && !isConsumable) return false;

            string prefabName = item.name;
            if (string.IsNullOrEmpty(prefabName)) return false;
            foodFound++;

            bool categoryUpdated = false;
            string category = CategoryManager.GetCategoryForPrefab(prefabName);
            if (category == "Unknown" || CategoryManager.NeedsReclassify)
            {
                HashSet<string> words = new HashSet<string>();
                AddWords(shared.m_name, words);
                AddWords(prefabName, words);

                bool isDrink = IsDrink(shared, words) || CategoryManager.IsDrinkPrefab(prefabName);
                // Hardcoded integrations keep the category they were mapped to.
                string newCategory = CategoryManager.IsHardcoded(prefabName)
                    ? category
                    : ClassifyDiet(shared, words, isDrink, prefabName);
                CategoryManager.Classify(prefabName, newCategory, isDrink);
                category = newCategory;
                if (ConfigManager.debugMode.Value)
                    FattyPlugin.Instance.Log.LogInfo($"Categorized '{prefabName}' as {newCategory}{(isDrink ? " (drink)" : "")}");
            }

            CategoryManager.FoodData food = CategoryManager.AllFoodData.Find(
                f => f != null && f.PrefabName == prefabName);

            if (food == null)
            {
                food = new CategoryManager.FoodData { PrefabName = prefabName };
                CategoryManager.AllFoodData.Add(food);
                categoryUpdated = true;
            }
            else if (food.Category != category || food.IsDrink != CategoryManager.IsDrinkPrefab(prefabName))
                categoryUpdated = true;

            CategoryManager.MapInGameName(shared.m_name, prefabName);

            // Overwrite the stored values with the live item's values on every scan.
            food.InGameName = shared.m_name;
            food.Health = shared.m_food;
            food.Stamina = shared.m_foodStamina;
            food.Eitr = shared.m_foodEitr;
            food.Regen = shared.m_foodRegen;
            food.BurnTime = shared.m_foodBurnTime;
            food.Category = category;
            food.IsDrink = CategoryManager.IsDrinkPrefab(prefabName);
            return categoryUpdated;
        }

        /// <summary>Classify by value first (Eitr-dominant food), then drink effects, then by name words.</summary>
        private static string ClassifyDiet(ItemDrop.ItemData.SharedData shared, HashSet<string> words, bool isDrink, string prefabName)
        {
            // Eitr-dominant food counts as Eitr before any word check.
            if (shared.m_foodEitr > 0f && (shared.m_foodEitr > shared.m_food || shared.m_foodEitr > shared.m_foodStamina))
                return "Eitr";

            // Drinks are classified by their consumed effect first; the word lists are the fallback.
            if (isDrink)
            {
                string byEffect = ClassifyDrinkByEffect(shared, prefabName);
                if (byEffect != null) return byEffect;
            }

            if (words.Overlaps(MeatWords)) return "Meat";
            if (words.Overlaps(FishWords)) return "Fish";
            if (words.Overlaps(SweetWords)) return "Sweet";
            if (words.Overlaps(VegetableWords)) return "Vegetable";
            return isDrink ? "Meat" : "Unknown";
        }

        /// <summary>
        /// Buckets a drink: the KnownDrinkDiets table first, then the first matching stat group of its
        /// consumed SE_Stats (Eitr, swimming → Fish, stamina/speed → Sweet, health/defense → Meat).
        /// Returns null when there is no SE_Stats or no matching stat, so the word lists decide.
        /// </summary>
        private static string ClassifyDrinkByEffect(ItemDrop.ItemData.SharedData shared, string prefabName)
        {
            if (prefabName != null && KnownDrinkDiets.TryGetValue(prefabName, out string diet))
                return diet;

            SE_Stats stats = shared.m_consumeStatusEffect as SE_Stats;
            if (stats == null) return null;

            if (stats.m_eitrOverTime > 0f || stats.m_eitrUpFront > 0f || stats.m_eitrRegenMultiplier > 1f)
                return "Eitr";
            if (stats.m_swimSpeedModifier > 0f || stats.m_swimStaminaUseModifier < 0f)
                return "Fish";
            if (stats.m_staminaOverTime > 0f || stats.m_staminaUpFront > 0f
                || stats.m_staminaRegenMultiplier > 1f || stats.m_runStaminaDrainModifier < 0f
                || stats.m_runStaminaUseModifier < 0f || stats.m_jumpStaminaUseModifier < 0f
                || stats.m_speedModifier > 0f)
                return "Sweet";

            if (stats.m_healthOverTime > 0f || stats.m_healthUpFront > 0f
                || stats.m_healthRegenMultiplier > 1f || stats.m_damageModifier > 1f
                || stats.m_addArmor > 0f || stats.m_armorMultiplier > 1f
                || stats.m_staggerModifier < 0f || stats.m_addMaxCarryWeight > 0f)
                return "Meat";

            return null;
        }

        /// <summary>True if any word fragment on the item names a drink.</summary>
        private static bool IsDrink(ItemDrop.ItemData.SharedData shared, HashSet<string> words)
        {
            return words.Overlaps(DrinkWords);
        }
    }
}
