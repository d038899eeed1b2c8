/*
 * Keeps a player's lifetime per-category food counts as one serialized string in the player's
 * custom data, parsed and written through CountsCodec. A one-entry cache holds the last raw string
 * and its parsed map, so repeated loads of unchanged data skip parsing. A schema number stored
 * next to the counts shows whether an older store must be rebuilt from the per-food lifetime log.
 * The "Unknown" category can hold counts but never earns milestones.
 */
using System.Collections.Generic;
using Fatty.Configuration;

namespace Fatty.Progression;

// Lifetime, global food-category counts, persisted to the player's custom
// data under one string key holding the whole serialized map.
public static class MilestoneStore
{
    private const string CountsKey = "Fatty.FoodCounts";
    private const string SchemaKey = "Fatty.FoodCountsSchema";
    /// <summary>
    /// A store with no schema key, or one that does not parse, is treated as schema 1 and is
    /// rebuilt.
    /// </summary>
    private const int CurrentSchema = 3;

    /// <summary>
    /// The cache is shared by all players. Loading a different player's string replaces it and
    /// parses again.
    /// </summary>
    private static string? _cachedRaw;
    private static Dictionary<string, int> _cachedCounts = null!;

    // Returns a copy so callers can mutate their result without touching the
    // cache.
    public static Dictionary<string, int> Load(Player player)
    {
        if (player == null || player.m_customData is null)
        {
            return new Dictionary<string, int>();
        }

        if (!player.m_customData.TryGetValue(CountsKey, out string raw) || string.IsNullOrEmpty(raw))
        {
            return new Dictionary<string, int>();
        }

        // The reference check is a quick way out before the string compare. On the first call
        // _cachedRaw is null, so any non-empty raw string gets parsed.
        if (!ReferenceEquals(raw, _cachedRaw) && raw != _cachedRaw)
        {
            _cachedCounts = CountsCodec.Parse(raw);
            _cachedRaw = raw;
        }

        // Save does not update the cache. The next Load sees the new string, which differs from
        // the cached one, and parses it again.
        return new Dictionary<string, int>(_cachedCounts);
    }

    // Present → new serialized string; serializes to nothing → key removed.
    public static void Save(Player player, Dictionary<string, int> counts)
    {
        if (player == null || player.m_customData is null || counts is null)
        {
            return;
        }

        string? serialized = CountsCodec.Serialize(counts);
        if (serialized is null)
        {
            player.m_customData.Remove(CountsKey);
            return;
        }

        player.m_customData[CountsKey] = serialized;
    }

    public static int Get(Dictionary<string, int> counts, string category)
    {
        if (counts is null || string.IsNullOrEmpty(category))
        {
            return 0;
        }

        return counts.TryGetValue(category, out int value) ? value : 0;
    }

    public static bool NeedsRebuild(Player player)
    {
        if (player == null || player.m_customData is null)
        {
            return false;
        }

        if (!player.m_customData.TryGetValue(SchemaKey, out string raw) || !int.TryParse(raw, out int schema))
        {
            schema = 1;
        }

        return schema < CurrentSchema;
    }

    // One-shot conversion of older-schema stores: refile every food from the
    // feast log under its current category. Any surplus in the old totals is
    // carried as Unknown.
    public static void RebuildFromLifetimeLog(Player player)
    {
        if (player == null || player.m_customData is null)
        {
            return;
        }

        Dictionary<string, int> log = FoodLifetimeLog.Load(player);
        Dictionary<string, int> rebuilt = new Dictionary<string, int>();
        foreach (KeyValuePair<string, int> food in log)
        {
            // Each food is mapped to its current canonical category, and foods that land in the
            // same category are added together.
            string category = CategoryManager.CanonicalCategory(CategoryManager.GetCategoryForPrefab(food.Key));
            rebuilt.TryGetValue(category, out int existing);
            rebuilt[category] = existing + food.Value;
        }

        Dictionary<string, int> legacy = Load(player);
        int legacyTotal = 0;
        foreach (KeyValuePair<string, int> entry in legacy)
        {
            legacyTotal += entry.Value;
        }

        int rebuiltTotal = 0;
        foreach (KeyValuePair<string, int> entry in rebuilt)
        {
            rebuiltTotal += entry.Value;
        }

        // For example, old totals of 120 against 100 rebuilt from the log add 20 to Unknown. When
        // the log holds as much as the old totals or more, the old per-category split is simply
        // replaced.
        if (legacyTotal > rebuiltTotal)
        {
            rebuilt.TryGetValue("Unknown", out int unknown);
            rebuilt["Unknown"] = unknown + (legacyTotal - rebuiltTotal);
        }

        Save(player, rebuilt);
        // The schema is written after the counts are saved, so NeedsRebuild returns false from now
        // on and the conversion runs only once per player.
        player.m_customData[SchemaKey] = CurrentSchema.ToString();
        FattyPlugin.Instance.Log.LogInfo($"[Fatty] Rebuilt lifetime food categories from the feast log: {log.Count} distinct food(s), " +
            $"{rebuiltTotal} eaten re-filed under the current categories" +
            (legacyTotal > rebuiltTotal ? $" (+{legacyTotal - rebuiltTotal} pre-log carried as Unknown)" : "") + ".");
    }

    /// <summary>
    /// Leaving out Unknown means counts carried over by the rebuild never unlock a perk.
    /// </summary>
    public static bool EarnsMilestones(string category) =>
        !string.IsNullOrEmpty(category) && category != "Unknown";
}
