using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Fatty.Progression
{
    /// <summary>
    /// Persists per-category food consumption counts on <see cref="Player"/>.
    /// Format: <c>Cat1=1,Cat2=3</c>.
    /// </summary>
    public static class MilestoneStore
    {
        private const string CountsKey = "Fatty.FoodCounts";

        /// <summary>Load category consumption counts from the player custom data bag.</summary>
        public static Dictionary<string, int> Load(Player player)
        {
            var counts = new Dictionary<string, int>();
            if (player == null || player.m_customData == null) return counts;

            if (!player.m_customData.TryGetValue(CountsKey, out string raw) || string.IsNullOrEmpty(raw))
                return counts;

            foreach (string pair in raw.Split(','))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0 || eq == pair.Length - 1) continue;
                string key = pair.Substring(0, eq);
                if (int.TryParse(pair.Substring(eq + 1), out int value) && value > 0)
                    counts[key] = value;
            }
            return counts;
        }

        /// <summary>Write category consumption counts back to the player custom data bag.</summary>
        public static void Save(Player player, Dictionary<string, int> counts)
        {
            if (player == null || player.m_customData == null || counts == null) return;

            var sb = new StringBuilder();
            foreach (var kv in counts)
            {
                if (kv.Value <= 0) continue;
                if (sb.Length > 0) sb.Append(',');
                sb.Append(kv.Key).Append('=').Append(kv.Value);
            }
            if (sb.Length == 0) player.m_customData.Remove(CountsKey);
            else                player.m_customData[CountsKey] = sb.ToString();
        }

        /// <summary>Get consumption count for a category, or 0 if absent.</summary>
        public static int Get(Dictionary<string, int> counts, string category)
        {
            if (counts == null || string.IsNullOrEmpty(category)) return 0;
            return counts.TryGetValue(category, out int value) ? value : 0;
        }

        /// <summary>True if this category earns milestone progress.</summary>
        public static bool EarnsMilestones(string category) =>
            !string.IsNullOrEmpty(category) && category != "Unknown";
    }
}
