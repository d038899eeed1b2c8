/*
 * Keeps a per-player count of each eaten prefab as one serialized string under a fixed key in the
 * player's custom data, so the record travels with the character. RecordEaten does a full Load,
 * increment and Save round trip on every eat.
 */
using System.Collections.Generic;
using UnityEngine;
using BepInEx;
using Fatty.Configuration;

namespace Fatty.Progression
{
    /// <summary>
    /// Per-player lifetime record of every edible eaten, kept as a `{ prefabName: count }` dictionary and persisted
    /// on the `Player` via `m_customData`.
    ///
    /// Counts are integral (`+1` per eat); `CountsCodec` handles reading and writing the stored form.
    /// </summary>
    public static class FoodLifetimeLog
    {
        /// <summary>
        /// Load looks only under this key, so changing it hides every count already saved on
        /// existing characters.
        /// </summary>
        private const string CountsKey = "Fatty.FoodLifetimeCounts";

        /// <summary>Reads the player's lifetime eat counts from `m_customData`. Returns an empty dict if absent.</summary>
        public static Dictionary<string, int> Load(Player player)
        {
            if (player == null || player.m_customData == null)
                return new Dictionary<string, int>();
            // A missing or empty entry counts as no meals yet and is never handed to the parser.
            if (!player.m_customData.TryGetValue(CountsKey, out string json) || string.IsNullOrEmpty(json))
                return new Dictionary<string, int>();
            return CountsCodec.Parse(json);
        }

        /// <summary>Persists the dictionary back to `m_customData`; the key is removed when the codec yields nothing.
        /// No-op without a player or counts.</summary>
        public static void Save(Player player, Dictionary<string, int> counts)
        {
            if (player == null || player.m_customData == null || counts == null)
                return;
            string serialised = CountsCodec.Serialize(counts);
            // A null result deletes the entry instead of storing null, so a later Load sees it as
            // absent.
            if (serialised == null)
                player.m_customData.Remove(CountsKey);
            else
                player.m_customData[CountsKey] = serialised;
        }

        /// <summary>
        /// Records one eat event. Reads the existing dictionary, increments (integral `+1`) if the prefab is already
        /// present else inserts `1`, and writes it back.
        /// </summary>
        public static void RecordEaten(Player player, string prefabName)
        {
            if (player == null || string.IsNullOrEmpty(prefabName))
                return;
            var counts = Load(player);
            // An absent prefab leaves current at 0, so its first eat stores 1.
            counts.TryGetValue(prefabName, out int current);
            counts[prefabName] = current + 1;
            Save(player, counts);
        }
    }
}
