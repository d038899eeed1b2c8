using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BepInEx;
using Newtonsoft.Json;
using UnityEngine;

namespace Fatty.Configuration
{
    public static class CategoryManager
    {
        public class FoodData
        {
            public string PrefabName { get; set; }
            public string InGameName { get; set; }
            public float Health { get; set; }
            public float Stamina { get; set; }
            public float Eitr { get; set; }
            public float Regen { get; set; }
            public float BurnTime { get; set; }
            public string Category { get; set; }
            public bool IsDrink { get; set; }

            public FoodData() { }
        }

        private class FoodDataFile
        {
            public int DataVersion { get; set; }
            public List<FoodData> Foods { get; set; }
        }

        public const int CurrentDataVersion = 5;
        public const string UnknownCategory = "Unknown";

        public static readonly string[] BaseCategories =
        {
            "Meat",
            "Produce",
            "Sweet",
            "Fish",
            "Eitr",
            "Unknown",
        };

        public static Dictionary<string, List<string>> Categories { get; private set; } =
            new Dictionary<string, List<string>>();
        // O(1) prefab -> category lookup, kept in sync with Categories through AddToCategory/ClearAll.
        private static readonly Dictionary<string, string> _categoryByPrefab =
            new Dictionary<string, string>();
        // O(1) in-game-name -> prefab lookup, filled from AllFoodData when the file is loaded.
        private static readonly Dictionary<string, string> _prefabByInGameName =
            new Dictionary<string, string>();
        public static HashSet<string> Drinks { get; private set; } =
            new HashSet<string>();

        // In-memory mirror of what's persisted to Fatty_FoodData.json
        public static List<FoodData> AllFoodData { get; private set; } = new List<FoodData>();

        private static string FoodDataPath =>
            Path.Combine(Paths.ConfigPath, "Fatty_FoodData.json");
        private static string BackupPath => FoodDataPath + ".bak";

        /// <summary>
        /// Loads Fatty_FoodData.json if it exists; otherwise generates the default categories in memory.
        /// Either way the base categories are guaranteed to exist afterwards.
        /// </summary>
        public static void Init()
        {
            if (File.Exists(FoodDataPath))
            {
                Load();
            }
            else
            {
                GenerateDefaultCategories();
            }
            EnsureBaseCategories();
        }

        /// <summary>
        /// Set when the on-disk file's data version is older than CurrentDataVersion or a rebuild was requested -
        /// signals that every food needs to be re-categorized.
        /// </summary>
        public static bool NeedsReclassify { get; internal set; }

        public static void EnsureBaseCategories()
        {
            foreach (string category in BaseCategories)
            {
                if (!Categories.ContainsKey(category))
                    Categories[category] = new List<string>();
            }
        }

        /// <summary>
        /// Adds <paramref name="prefabName"/> to the named category's name list, creating the category if it
        /// doesn't exist yet. Does nothing if already present. A prefab belongs to at most one category:
        /// moving it to a new category drops its old membership.
        /// </summary>
        public static void AddToCategory(string category, string prefabName)
        {
            if (string.IsNullOrEmpty(category) || string.IsNullOrEmpty(prefabName))
                return;
            category = CanonicalCategory(category); // a file or caller from an older version may still say "Vegetable"

            if (_categoryByPrefab.TryGetValue(prefabName, out string existingCategory))
            {
                if (existingCategory == category)
                    return; // already a member of this category, nothing to change
                // Already belongs to some other category - move it (drop from its previous one first).
                if (Categories.TryGetValue(existingCategory, out List<string> previousMembers))
                    previousMembers.Remove(prefabName);
            }

            if (!Categories.TryGetValue(category, out List<string> members))
            {
                members = new List<string>();
                Categories[category] = members;
            }
            if (!members.Contains(prefabName))
                members.Add(prefabName);
            _categoryByPrefab[prefabName] = category;
        }

        /// <summary>
        /// Records an in-game display name for <paramref name="prefabName"/> so it can be mapped back to the
        /// prefab key. Does nothing for null/empty inputs.
        /// </summary>
        public static void MapInGameName(string inGameName, string prefabName)
        {
            if (string.IsNullOrEmpty(inGameName) || string.IsNullOrEmpty(prefabName))
                return;
            _prefabByInGameName[inGameName] = prefabName;
        }

        /// <summary>
        /// Returns the prefab name previously registered for <paramref name="inGameName"/> via MapInGameName(),
        /// or null if no mapping exists.
        /// </summary>
        public static string GetPrefabNameForInGameName(string inGameName)
        {
            if (string.IsNullOrEmpty(inGameName))
                return null;
            return _prefabByInGameName.TryGetValue(inGameName, out string prefabName) ? prefabName : null;
        }

        /// <summary>
        /// Marks or unmarks <paramref name="prefabName"/> as a drink.
        /// </summary>
        public static void SetDrink(string prefabName, bool isDrink)
        {
            if (string.IsNullOrEmpty(prefabName))
                return;
            if (isDrink)
                Drinks.Add(prefabName);
            else
                Drinks.Remove(prefabName);
        }

        /// <summary>
        /// True if <paramref name="prefabName"/> is currently flagged as a drink.
        /// </summary>
        public static bool IsDrinkPrefab(string prefabName)
        {
            return !string.IsNullOrEmpty(prefabName) && Drinks.Contains(prefabName);
        }

        /// <summary>
        /// Convenience for the common "add to its category and set its drink flag" case. Either half is a no-op
        /// when its corresponding argument is null/empty, matching AddToCategory()/SetDrink()'s own guards.
        /// </summary>
        public static void Classify(string prefabName, string category, bool isDrink)
        {
            AddToCategory(category, prefabName);
            SetDrink(prefabName, isDrink);
        }

        private static readonly HashSet<string> _hardcoded = new HashSet<string>();

        /// <summary>
        /// True if <paramref name="prefabName"/> was registered through AddHardcodedCategory().
        /// </summary>
        public static bool IsHardcoded(string prefabName)
        {
            return !string.IsNullOrEmpty(prefabName) && _hardcoded.Contains(prefabName);
        }

        /// <summary>
        /// Adds <paramref name="prefabName"/> to the category and marks it as hardcoded.
        /// </summary>
        public static void AddHardcodedCategory(string category, string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return;
            AddToCategory(category, prefabName);
            _hardcoded.Add(prefabName);
        }

        /// <summary>
        /// Flags <paramref name="prefabName"/> as a drink.
        /// </summary>
        public static void MarkHardcodedDrink(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return;
            SetDrink(prefabName, true);
        }

        /// <summary>
        /// Empties Categories, Drinks and both lookup dictionaries.
        /// </summary>
        private static void ClearAll()
        {
            Categories.Clear();
            Drinks.Clear();
            _categoryByPrefab.Clear();
            _prefabByInGameName.Clear();
        }

        private static void GenerateDefaultCategories()
        {
            ClearAll();

            AddAll("Meat", new[]
            {
                "CookedMeat",
                "NeckTailGrilled",
                "DeerMeatCooked",
                "SerpentMeatCooked",
                "LoxMeatCooked",
                "WolfMeatCooked",
                "BugMeatCooked"
            });

            AddAll("Produce", new[]
            {
                "Turnip",
                "Carrot",
                "Onion",
                "Mushroom",
                "MushroomYellow",
                "MushroomBlue"
            });

            AddAll("Sweet", new[]
            {
                "Raspberry",
                "Blueberry",
                "Cloudberry",
                "Honey",
                "MeadTasty"
            });

            AddAll("Fish", new[]
            {
                "FishRaw",
                "FishCooked"
            });

            AddAll("Eitr", new[]
            {
                "MushroomMagecap",
                "SeekerAspic",
                "MushroomOmelette",
                "MagicallyStuffedShroom",
                "YggdrasilPorridge",
                "MisthareSupreme",
            });

            EnsureBaseCategories();

            // Default drinks. MeadTasty also sits under "Sweet" above.
            string[] defaultTankardDrinks = { "MeadTasty", "MeadHealthMinor", "MeadStaminaMinor" };
            foreach (string drink in defaultTankardDrinks)
                Drinks.Add(drink);
        }

        private static void AddAll(string category, params string[] prefabNames)
        {
            foreach (string prefabName in prefabNames)
                AddToCategory(category, prefabName);
        }

        public static void Load()
        {
            try
            {
                // Re-initialize the lookup state before the JSON deserializes into it - otherwise calling
                // Load() a second time would append to whatever's already there instead of replacing it.
                ClearAll();
                AllFoodData.Clear();

                NeedsReclassify = false;
                int dataVersion = ReadFile(File.ReadAllText(FoodDataPath));

                // Registered for every loaded entry, even when the file is about to be migrated.
                foreach (FoodData food in AllFoodData)
                {
                    if (food != null && !string.IsNullOrWhiteSpace(food.PrefabName))
                        MapInGameName(food.InGameName, food.PrefabName);
                }

                if (dataVersion < CurrentDataVersion)
                {
                    Migrate(dataVersion);
                    return;
                }

                foreach (FoodData food in AllFoodData)
                {
                    if (food == null || string.IsNullOrWhiteSpace(food.PrefabName))
                        continue;
                    AddToCategory(string.IsNullOrWhiteSpace(food.Category) ? UnknownCategory : food.Category, food.PrefabName);
                    SetDrink(food.PrefabName, food.IsDrink);
                }
                FattyPlugin.Instance.Log.LogInfo($"Successfully loaded Fatty_FoodData.json with {AllFoodData.Count} items ({Drinks.Count} drinks).");
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Error loading FoodData JSON: {e.Message}. Falling back to defaults.");
                AllFoodData.Clear();
                GenerateDefaultCategories();
            }
        }

        /// <summary>
        /// Parses the JSON text into AllFoodData; returns the file's data version (1 for a legacy bare array).
        /// </summary>
        private static int ReadFile(string json)
        {
            if (json.TrimStart().StartsWith("["))
            {
                AllFoodData = JsonConvert.DeserializeObject<List<FoodData>>(json) ?? new List<FoodData>();
                return 1;
            }
            FoodDataFile file = JsonConvert.DeserializeObject<FoodDataFile>(json);
            AllFoodData = file?.Foods ?? new List<FoodData>();
            return file?.DataVersion ?? 1;
        }

        private static void Migrate(int fromVersion)
        {
            try
            {
                File.Copy(FoodDataPath, BackupPath, overwrite: true);
                FattyPlugin.Instance.Log.LogWarning(
                    $"Fatty: migrating Fatty_FoodData.json from data version {fromVersion} to {CurrentDataVersion}. " +
                    "Every food will be re-categorized, so any hand-edited categories WILL be overwritten - your previous file has been backed up to Fatty_FoodData.json.bak.");
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty: could not back up Fatty_FoodData.json before migrating ({e.Message}). Migrating anyway.");
            }

            // Reset the category state and flag a full re-categorization.
            Categories.Clear();
            Drinks.Clear();
            _categoryByPrefab.Clear();
            EnsureBaseCategories();
            NeedsReclassify = true;
        }

        /// <summary>
        /// Backs the file up to Fatty_FoodData.json.bak (same as Migrate() above), wipes the in-memory
        /// category/drink state and flags that every food needs to be re-categorized.
        /// </summary>
        public static void RequestRebuild()
        {
            try
            {
                if (File.Exists(FoodDataPath))
                    File.Copy(FoodDataPath, BackupPath, overwrite: true);
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Fatty: could not back up Fatty_FoodData.json before rebuilding ({e.Message}). Rebuilding anyway.");
            }

            FattyPlugin.Instance.Log.LogWarning(
                "Fatty: 'Rebuild Food Data' is on - every food will be re-categorized from scratch this launch and " +
                "any hand-edited categories WILL be overwritten. Your previous file has been backed up to " +
                "Fatty_FoodData.json.bak. The setting turns itself back off once the rebuild completes.");

            Categories.Clear();
            Drinks.Clear();
            _categoryByPrefab.Clear();
            EnsureBaseCategories();
            NeedsReclassify = true;
        }

        /// <summary>
        /// Wraps AllFoodData in {DataVersion, Foods} with the current data version and writes it to
        /// Fatty_FoodData.json.
        /// </summary>
        public static void Save()
        {
            try
            {
                var file = new FoodDataFile
                {
                    DataVersion = CurrentDataVersion,
                    Foods = AllFoodData,
                };
                string json = JsonConvert.SerializeObject(file, Formatting.Indented);
                File.WriteAllText(FoodDataPath, json);
                FattyPlugin.Instance.Log.LogInfo("Successfully updated Fatty_FoodData.json");
            }
            catch (Exception e)
            {
                FattyPlugin.Instance.Log.LogError($"Error saving FoodData JSON: {e.Message}");
            }
        }

        /// <summary>
        /// The name the current version uses for <paramref name="category"/>: the older "Vegetable" is
        /// "Produce" now; every other name comes back unchanged.
        /// </summary>
        public static string CanonicalCategory(string category)
        {
            return category == "Vegetable" ? "Produce" : category;
        }

        public static string GetCategoryForPrefab(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
                return UnknownCategory;
            return _categoryByPrefab.TryGetValue(prefabName, out string category) ? category : UnknownCategory;
        }
    }
}
