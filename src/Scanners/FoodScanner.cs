/*
 * Harmony postfixes on ZNetScene.Awake and Player.OnSpawned both try to start one coroutine, which
 * copies ObjectDB's item prefabs and walks them a hundred per frame. Each prefab with food stats
 * or the Consumable type gets a diet category and a drink flag through CategoryManager, and its
 * stats are copied into a FoodData entry. After the walk, the data file is saved if any entry
 * changed or a reclassification was pending. Then the one-shot rebuild setting is cleared,
 * ScanComplete is raised and milestone counts are rebuilt. The shared _hasScanned flag stops a
 * second trigger from starting a parallel walk, and it is cleared again whenever setup fails so
 * the next spawn retries.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Fatty.Configuration;

namespace Fatty.Scanners
{
    [HarmonyPatch]
    public static class FoodScanner
    {
        /// <summary>
        /// Raised once, at the end of the first scan that gets past setup; nothing in this class
        /// lowers it again.
        /// </summary>
        public static bool ScanComplete { get; private set; } = false;
        /// <summary>
        /// Set at the start of a scan rather than its end, so a trigger that fires while the
        /// multi-frame walk is still running does not start a second one.
        /// </summary>
        private static bool _hasScanned = false;
        /// <summary>
        /// With 850 prefabs the loop yields after items 100, 200 … 800, so the walk spans nine
        /// frames.
        /// </summary>
        private const int ItemsPerFrame = 100;

        // Drinks whose diet is fixed regardless of their status effect.
        private static readonly Dictionary<string, string> KnownDrinkDiets =
            new Dictionary<string, string> { { "MeadTasty", "Sweet" } };

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPostfix]
        public static void ZNetScene_Awake_Postfix(ZNetScene __instance)
        {
            // The coroutine is hosted on the ZNetScene component, so Unity stops it if that object
            // is destroyed mid-scan.
            try
            {
                if (_hasScanned || __instance == null) return;
                __instance.StartCoroutine(ScanRoutine());
            }
            catch (System.Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Dynamic Food Scanner (start). Reason: {ex}");
            }
        }

        // Retry trigger: ZNetScene.Awake can run before ObjectDB is populated. The scan also
        // starts at Player.OnSpawned and aborts cheaply if ObjectDB is still empty,
        // leaving _hasScanned false until the next spawn.
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        [HarmonyPostfix]
        public static void Player_OnSpawned_Postfix(Player __instance)
        {
            // Milestone spawn handling has its own try, so a failure there cannot block the scan
            // retry below, and a scan failure cannot block milestone handling.
            try { Progression.FoodMilestones.OnSpawned(__instance); }
            catch (System.Exception ex) { FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Milestones (spawn). Reason: {ex}"); }

            try
            {
                if (_hasScanned || __instance == null) return;
                // Here the coroutine is hosted on the spawned player instead.
                __instance.StartCoroutine(ScanRoutine());
            }
            catch (System.Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Dynamic Food Scanner (spawn). Reason: {ex}");
            }
        }

        private static IEnumerator ScanRoutine()
        {
            if (_hasScanned) yield break;
            // StartCoroutine runs the routine synchronously up to its first yield, so the flag is
            // already set by the time the postfix returns.
            _hasScanned = true;

            // Setup lives in its own try/catch because a try block with a catch clause cannot
            // contain yield return; an exception there must not take down the coroutine.
            List<GameObject> snapshot = null;
            bool setupOk = false;
            try
            {
                FattyPlugin.Instance.Log.LogInfo("Scanning ObjectDB for custom food items...");

                ObjectDB db = ObjectDB.instance;
                // ObjectDB can be null/empty when ZNetScene.Awake runs before the game registers
                // prefabs; _hasScanned stays false so a retry at player spawn can fire.
                if (db == null || db.m_items == null || db.m_items.Count == 0)
                {
                    FattyPlugin.Instance.Log.LogInfo("Fatty: ObjectDB not populated yet; deferring food scan until player spawn.");
                    _hasScanned = false;
                    yield break; // setupOk stays false: snapshot is null, nothing to scan.
                }

                // Runs before the integration step and the item walk, so both of them see the base
                // categories.
                CategoryManager.EnsureBaseCategories();

                // Apply Valheim Cuisine integrations to force hardcoded values over known categories
                Integrations.MapHardcodedIntegrations(CategoryManager.Categories);

                // Snapshot the item list: never hold a live ObjectDB enumerator across the
                // cooperative frame yields below.
                snapshot = new List<GameObject>(db.m_items);
                setupOk = true;
            }
            catch (System.Exception ex)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Dynamic Food Scanner (setup). Reason: {ex}");
                // A failed setup leaves the flag clear, so the next Player.OnSpawned tries the
                // scan again.
                _hasScanned = false;
            }
            if (!setupOk) yield break;

            bool categoryUpdated = false;
            int processed = 0;
            int foodFound = 0;

            // Each item has its own try, so a prefab that throws is logged and skipped while the
            // rest of the walk continues.
            foreach (var item in snapshot)
            {
                try
                {
                    if (ProcessItem(item, ref foodFound))
                        categoryUpdated = true;
                }
                catch (System.Exception ex)
                {
                    FattyPlugin.Instance.Log.LogError($"Fatty Mod: Skipped a food item during scan. Reason: {ex}");
                }
                // Because of the pre-increment, the yield comes after the 100th, 200th, … item and
                // never before the first.
                if (++processed % ItemsPerFrame == 0)
                    yield return null;
            }

            // A pending reclassification must persist the rebuilt classifications even when
            // no prefab's category happened to change.
            bool reclassified = CategoryManager.NeedsReclassify;
            if (categoryUpdated || reclassified)
            {
                try { CategoryManager.Save(); }
                catch (System.Exception ex) { FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Food Data Save. Reason: {ex}"); }
            }
            // Reset only after the whole walk, because ProcessItem reads the flag for every item
            // to decide whether to reclassify it.
            CategoryManager.NeedsReclassify = false;

            // Consume the one-shot rebuild flag after the scan.
            bool rebuilt = ConfigManager.rebuildFoodData.Value;
            if (rebuilt)
                ConfigManager.rebuildFoodData.Value = false;

            string saveNote = (categoryUpdated || reclassified) ? "data saved" : "no change";
            // When both the rebuild setting and a reclassification are set, the note reads ",
            // rebuilt on request"; for 12 items the log says "12 food item(s) catalogued (data
            // saved, rebuilt on request)".
            string extra = rebuilt ? ", rebuilt on request" : (reclassified ? ", migrated to new categories" : "");
            FattyPlugin.Instance.Log.LogInfo($"Fatty food scan complete: {foodFound} food item(s) catalogued ({saveNote}{extra}).");
            ScanComplete = true;

            // Runs after ScanComplete is raised and any save has been attempted, so the rebuild
            // sees the finished food data.
            try { Progression.FoodMilestones.TryRebuildCounts(Player.m_localPlayer); }
            catch (System.Exception ex) { FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Milestone Count Rebuild. Reason: {ex}"); }
        }

        /// <summary>
        /// Returns true only when an entry is new or its category or drink flag changed; foodFound
        /// counts every food or drink prefab, whether it changed or not.
        /// </summary>
        private static bool ProcessItem(GameObject item, ref int foodFound)
        {
            if (item == null) return false;
            var itemDrop = item.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
                return false;

            var shared = itemDrop.m_itemData.m_shared;

            // Any positive health, stamina or eitr value marks food, and any Consumable is a drink
            // candidate. So a Consumable with no food stats still passes, and an item can be both.
            bool isFood  = shared.m_food > 0 || shared.m_foodStamina > 0 || shared.m_foodEitr > 0;
            bool isDrink = shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable;

            if (!isFood && !isDrink) return false;

            string prefabName = item.name;
            if (string.IsNullOrEmpty(prefabName)) return false;
            // Counted before any classification, so the total includes items whose category stays
            // Unknown.
            foodFound++;

            bool wasUpdated = false;
            string category = CategoryManager.GetCategoryForPrefab(prefabName);

            // Classify only unknown items, or all items when a reclassification is pending.
            // Words come from both the display name and the prefab name; hardcoded
            // integrations keep their category.
            if (category == "Unknown" || CategoryManager.NeedsReclassify)
            {
                // The word set merges both names, so a prefab named "MeadTasty" contributes "mead"
                // and "tasty" even when the display name yields nothing useful.
                var words = FoodWordClassifier.SplitWords(shared.m_name, prefabName);
                bool isDrinkItem = IsDrink(shared, words) || CategoryManager.IsDrinkPrefab(prefabName);
                // Hardcoded prefabs skip classification but still pass through Classify, so their
                // drink flag is recorded alongside the category they keep.
                string classified = CategoryManager.IsHardcoded(prefabName)
                    ? category
                    : ClassifyDiet(shared, words, isDrinkItem, prefabName);
                CategoryManager.Classify(prefabName, classified, isDrinkItem);
                category = classified;
                if (ConfigManager.debugMode.Value)
                    FattyPlugin.Instance.Log.LogInfo($"Categorized '{prefabName}' as {classified}{(isDrinkItem ? " (drink)" : "")}");
            }

            // Update or Create Food Data
            var existingData = CategoryManager.AllFoodData.Find(f => f != null && f.PrefabName == prefabName);
            if (existingData == null)
            {
                existingData = new CategoryManager.FoodData { PrefabName = prefabName };
                CategoryManager.AllFoodData.Add(existingData);
                wasUpdated = true;
            }
            // An unchanged entry must not mark the whole data file dirty.
            else if (existingData.Category != category
                || existingData.IsDrink != CategoryManager.IsDrinkPrefab(prefabName))
            {
                // The stored category and drink flag are compared before the assignments below
                // overwrite them; the drink flag is checked against the marking Classify just
                // made.
                wasUpdated = true;
            }

            // Stats and the in-game name are refreshed on every scan, but a stat-only change does
            // not mark the file dirty, so it is written only when some other change triggers a
            // save.
            CategoryManager.MapInGameName(shared.m_name, prefabName);
            existingData.InGameName = shared.m_name;
            existingData.Health = shared.m_food;
            existingData.Stamina = shared.m_foodStamina;
            existingData.Eitr = shared.m_foodEitr;
            existingData.Regen = shared.m_foodRegen;
            existingData.BurnTime = shared.m_foodBurnTime;
            existingData.Category = category;
            existingData.IsDrink = CategoryManager.IsDrinkPrefab(prefabName);

            return wasUpdated;
        }

        /// <summary>
        /// Order decides ties: eitr stats first, then a drink's status effect, then name words,
        /// then the drink default. Food with 40 eitr, 20 health and 60 stamina is Eitr, since
        /// exceeding either health or stamina is enough.
        /// </summary>
        private static string ClassifyDiet(ItemDrop.ItemData.SharedData shared, HashSet<string> words, bool isDrink, string prefabName)
        {
            // Food whose eitr exceeds its health or stamina is Eitr food.
            if (shared.m_foodEitr > 0f && (shared.m_foodEitr > shared.m_food || shared.m_foodEitr > shared.m_foodStamina))
                return "Eitr";

            // A drink's diet is read from its own status effect first.
            if (isDrink)
            {
                string byEffect = ClassifyDrinkByEffect(shared, prefabName);
                if (byEffect != null) return byEffect;
            }

            // Reached by drinks whose effect matched nothing and by all non-drink foods.
            string byWords = FoodWordClassifier.ClassifyDiet(words);
            if (byWords != null) return byWords;

            // Unmatched drinks default to Meat.
            if (isDrink) return "Meat";

            // Unknown keeps the prefab eligible for classification on the next scan, since
            // ProcessItem reclassifies entries whose category is Unknown.
            return "Unknown";
        }

        private static string ClassifyDrinkByEffect(ItemDrop.ItemData.SharedData shared, string prefabName)
        {
            // The fixed table wins over whatever the status effect would say.
            if (prefabName != null && KnownDrinkDiets.TryGetValue(prefabName, out var known))
                return known;

            // Effects that are not SE_Stats give null, which sends the drink on to the word match.
            var se = shared.m_consumeStatusEffect as SE_Stats;
            if (se == null) return null;

            bool eitrDrink   = se.m_eitrOverTime > 0f || se.m_eitrUpFront > 0f || se.m_eitrRegenMultiplier > 1f;
            bool fishDrink   = se.m_swimSpeedModifier > 0f || se.m_swimStaminaUseModifier < 0f;
            bool staminaDrink = se.m_staminaOverTime > 0f || se.m_staminaUpFront > 0f || se.m_staminaRegenMultiplier > 1f
                             || se.m_runStaminaDrainModifier < 0f || se.m_runStaminaUseModifier < 0f
                             || se.m_jumpStaminaUseModifier < 0f || se.m_speedModifier > 0f;
            // The meat bucket is the rest (health/combat/armor/load/stagger), checked after Fish and Sweet.
            bool meatDrink   = se.m_healthOverTime > 0f || se.m_healthUpFront > 0f || se.m_healthRegenMultiplier > 1f
                             || se.m_damageModifier > 1f || se.m_addArmor > 0f || se.m_armorMultiplier > 1f
                             || se.m_staggerModifier < 0f || se.m_addMaxCarryWeight > 0f;

            // Checked in priority order, so a drink that raises eitr regen and also heals is Eitr,
            // and one that speeds both swimming and running is Fish.
            if (eitrDrink) return "Eitr";
            if (fishDrink) return "Fish";
            if (staminaDrink) return "Sweet";
            if (meatDrink) return "Meat";
            return null;
        }

        // True when any drink word appears among the item's name words.
        private static bool IsDrink(ItemDrop.ItemData.SharedData shared, HashSet<string> words)
        {
            return FoodWordClassifier.IsDrink(words);
        }
    }
}
