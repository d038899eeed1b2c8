/*
 * Mirrors each player's meal counts into an in-memory map keyed by name, then publishes it as one
 * JSON file per player plus one aggregate file. LoadAll fills the map from existing player files
 * once per world. Merge replaces a record's counts and marks it dirty. Flush writes only the dirty
 * player files and then rewrites the aggregate from the whole map. Reset empties everything for
 * the next world. Summary fields are computed only at write time, and no path here deletes a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using Newtonsoft.Json;

namespace Fatty.Progression
{
    /// <summary>
    /// Feast Agent: writes each player's lifetime feast record to <c>BepInEx/config/Fatty/feasts/&lt;player&gt;.json</c>,
    /// plus one aggregate <c>AlteTec_feasts.json</c> for the server agent to read. This mod only publishes data;
    /// cross-player ranking/leaderboards belong to the server agent.
    ///
    /// Export-only: a flush never deletes the last written files.
    /// </summary>
    internal static class FeastRegistry
    {
        /// <summary>
        /// Keyed case-insensitively, so names that differ only in letter case share one record; the
        /// spelling last passed to Merge becomes the stored and written name.
        /// </summary>
        private static readonly Dictionary<string, FeastRecord> _records =
            new Dictionary<string, FeastRecord>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set when the players folder itself could not be listed; Flush then writes nothing until
        /// Reset clears it, so a partial map never overwrites files that were not read.
        /// </summary>
        private static bool _loadFailed = false;
        /// <summary>
        /// Makes LoadAll run once per world; it is set before reading, so a failed load is not
        /// retried until Reset.
        /// </summary>
        private static bool _loaded     = false;
        /// <summary>
        /// Written files carry no byte order mark; reading goes through Encoding.UTF8, which
        /// accepts files with or without one.
        /// </summary>
        private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);

        private const string AggregateFileName = "AlteTec_feasts.json";

        internal static string RootDir    => System.IO.Path.Combine(Paths.ConfigPath, "Fatty");
        internal static string PlayersDir => System.IO.Path.Combine(RootDir, "feasts");
        internal static string AggregatePath => System.IO.Path.Combine(RootDir, AggregateFileName);

        internal static int Count => _records.Count;

        /// <summary>Reads every file into the in-memory map. A corrupt file starts THAT player empty rather than
        /// losing the lot; only an unreadable folder disables writing (so the next flush cannot clobber good data).</summary>
        internal static void LoadAll()
        {
            if (_loaded) return;
            _loaded = true;
            try
            {
                // Creating the folder first means a fresh install lists an empty directory instead
                // of throwing, so only real access errors reach the outer catch and disable
                // writing.
                Directory.CreateDirectory(PlayersDir);
                foreach (string file in Directory.GetFiles(PlayersDir, "*.json"))
                {
                    try
                    {
                        // Only name, id, timestamp and the two count maps are kept; total,
                        // distinct and favourite values in the file are ignored and recomputed by
                        // ToDto on the next write.
                        PlayerDto dto = JsonConvert.DeserializeObject<PlayerDto>(File.ReadAllText(file, Encoding.UTF8));
                        if (dto == null) continue;
                        string name = dto.Name;
                        // Files whose stored name is empty or a placeholder are skipped; when two
                        // files hold names equal under the case-insensitive key, the one read
                        // later replaces the other.
                        if (!IsUsableName(name)) continue;
                        // Loaded records start with Dirty false, so Flush does not rewrite their
                        // files until Merge touches them, though they still appear in the
                        // aggregate.
                        _records[name] = new FeastRecord
                        {
                            Name           = name,
                            PlayerId       = dto.PlayerId,
                            LastUpdated    = dto.LastUpdated ?? "",
                            FoodCounts     = dto.FoodCounts     ?? new Dictionary<string, int>(),
                            CategoryCounts = dto.CategoryCounts ?? new Dictionary<string, int>()
                        };
                    }
                    catch (Exception ex)
                    {
                        FattyPlugin.Instance.Log.LogWarning(
                            $"Fatty: feast record '{Path.GetFileName(file)}' could not be read ({ex.Message}); that player starts empty.");
                    }
                }
                FattyPlugin.Instance.Log.LogInfo($"Fatty: feast export loaded {_records.Count} player record(s).");
            }
            catch (Exception ex)
            {
                _loadFailed = true;
                FattyPlugin.Instance.Log.LogError(
                    $"Fatty Mod: Feature Lost - Feast Export. The record store could not be read, so nothing will be written " +
                    $"(rather than overwriting it with an incomplete file). Reason: {ex}");
            }
        }

        /// <summary>Replaces the stored counts with the current ones and marks the record for the next flush.</summary>
        internal static void Merge(string name, long playerId,
            Dictionary<string, int> foodCounts, Dictionary<string, int> categoryCounts)
        {
            // A null food map ignores the whole call, while a null category map keeps the previous
            // category counts.
            if (!IsUsableName(name) || foodCounts == null) return;

            if (!_records.TryGetValue(name, out FeastRecord rec))
            {
                rec = new FeastRecord { Name = name };
                _records[name] = rec;
            }
            rec.Name = name;
            // A zero id keeps whatever id was already stored, so a call without an id does not
            // erase a loaded one.
            if (playerId != 0) rec.PlayerId = playerId;

            // The caller's dictionaries are stored by reference, not copied, so later changes the
            // caller makes to them also show in the next flush.
            rec.FoodCounts = foodCounts;
            if (categoryCounts != null)
            {
                rec.CategoryCounts = categoryCounts;
            }
            // Round-trip "o" format in UTC, so the timestamp sorts and parses the same on any
            // machine.
            rec.LastUpdated = DateTime.UtcNow.ToString("o");
            rec.Dirty = true;
        }

        /// <summary>Writes every dirty player file (atomically), then regenerates the aggregate. Never deletes.</summary>
        internal static void Flush()
        {
            if (_loadFailed) return;
            try { Directory.CreateDirectory(PlayersDir); }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogWarning($"Fatty: feast export directory could not be created ({ex.Message}).");
                return;
            }

            // A record whose write fails stays dirty and is tried again on the next Flush.
            foreach (FeastRecord rec in _records.Values)
            {
                if (!rec.Dirty) continue;
                string json = JsonConvert.SerializeObject(ToDto(rec), Formatting.Indented);
                if (WriteAtomic(PlayerFilePath(rec.Name), json)) rec.Dirty = false;
            }

            // Rebuilt from the entire in-memory map on every flush, even when no player was dirty;
            // players neither loaded nor merged since the last Reset are absent from it.
            string aggregateJson = JsonConvert.SerializeObject(BuildAggregate(), Formatting.Indented);
            WriteAtomic(AggregatePath, aggregateJson);
        }

        /// <summary>Tears the in-memory map down (world change) so the next world starts from a fresh load.</summary>
        internal static void Reset()
        {
            // Dirty records not yet flushed are dropped here, so Flush must run first for their
            // changes to reach disk.
            _records.Clear();
            _loaded = false;
            // Clearing the failure flag lets the next LoadAll retry a folder that was unreadable
            // before.
            _loadFailed = false;
        }

        private static AggregateDto BuildAggregate()
        {
            var players = new Dictionary<string, PlayerDto>();
            foreach (FeastRecord rec in _records.Values)
                players[rec.Name] = ToDto(rec);

            return new AggregateDto
            {
                GeneratedAt = DateTime.UtcNow.ToString("o"),
                Source      = "Fatty 1.3.1",
                Players     = players
            };
        }

        /// <summary>Derived, human-facing summary fields are computed here, not stored on the record.</summary>
        private static PlayerDto ToDto(FeastRecord rec)
        {
            // The total is the plain sum of food counts; DistinctFoods counts keys, including any
            // stored with a zero count.
            int total = 0;
            foreach (int c in rec.FoodCounts.Values) total += c;

            return new PlayerDto
            {
                Name           = rec.Name,
                PlayerId       = rec.PlayerId,
                LastUpdated    = rec.LastUpdated,
                TotalMeals     = total,
                DistinctFoods  = rec.FoodCounts.Count,
                FavouriteFood  = FavouriteOf(rec.FoodCounts),
                FoodCounts     = rec.FoodCounts,
                CategoryCounts = rec.CategoryCounts
            };
        }

        /// <summary>
        /// Returns the key with the strictly highest count, or null when the map is empty, all
        /// counts are zero or the top count is shared. An equal count sets the tie flag and a larger
        /// one clears it. Example:
        /// {A:3, B:5, C:5} ends with best B at 5 and the tie flag set, so null; {A:5, B:2} returns
        /// A.
        /// </summary>
        private static string FavouriteOf(Dictionary<string, int> counts)
        {
            if (counts == null || counts.Count == 0) return null;
            string best = null; int bestCount = 0; bool topTied = false;
            foreach (var kvp in counts)
            {
                if (kvp.Value > bestCount)   { best = kvp.Key; bestCount = kvp.Value; topTied = false; }
                else if (kvp.Value == bestCount) topTied = true;
            }
            return (bestCount > 0 && !topTied) ? best : null;
        }

        /// <summary>Writes via a sibling temp file then swaps it in, so a reader never sees a half-written file.</summary>
        private static bool WriteAtomic(string path, string contents)
        {
            // The temp file sits beside the target so Replace and Move stay within one folder; a
            // leftover temp from an earlier run is simply overwritten.
            string tmp = path + ".tmp";
            try
            {
                File.WriteAllText(tmp, contents, Utf8NoBom);
                // Replace swaps the new content over an existing file without keeping a backup;
                // Move handles the first write, since Replace needs an existing target.
                if (File.Exists(path)) File.Replace(tmp, path, null);
                else File.Move(tmp, path);
                return true;
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogWarning($"Fatty: could not write '{Path.GetFileName(path)}' ({ex.Message}).");
                // A half-written temp file is removed on failure; errors while deleting it are
                // swallowed so the caller still gets false.
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                return false;
            }
        }

        private static string PlayerFilePath(string name)
        {
            // Example: "A/B" becomes "A_B" plus an underscore and eight hex digits of the original
            // name's hash, while a player really named "A_B" keeps plain "A_B.json".
            string safe = Sanitize(name);
            // A sanitised name can collide with another player's real name; suffix altered
            // spellings with the original's hash so the file names stay unique.
            if (!string.Equals(safe, name, StringComparison.Ordinal))
                safe = safe + "_" + unchecked((uint)name.GetHashCode()).ToString("x8");
            return Path.Combine(PlayersDir, safe + ".json");
        }

        /// <summary>Strips filesystem-reserved characters from a character name before it becomes a filename.
        /// Collisions are resolved in <see cref="PlayerFilePath"/>.</summary>
        private static string Sanitize(string name)
        {
            // Null or empty names map to a fixed stem, though the names reaching here have already
            // passed IsUsableName.
            if (string.IsNullOrEmpty(name)) return "unknown";
            var sb = new StringBuilder(name.Length);
            // The invalid set comes from the running platform, so one name can sanitise
            // differently on different operating systems.
            char[] invalid = Path.GetInvalidFileNameChars();
            foreach (char c in name) sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            return sb.ToString();
        }

        /// <summary>Rejects empty names and the placeholder names no real player can claim.</summary>
        internal static bool IsUsableName(string name)
        {
            // Placeholders are matched with case-sensitive ordinal equality, so other spellings of
            // them pass.
            return !string.IsNullOrWhiteSpace(name) && name != "Stranger" && name != "...";
        }

        // ---------- data shapes (snake_case JSON) ----------

        private class AggregateDto
        {
            /// <summary>
            /// Top-level shape of the aggregate file; the players map is keyed by each record's
            /// stored name.
            /// </summary>
            [JsonProperty("generated_at")] public string GeneratedAt;
            [JsonProperty("source")]       public string Source;
            [JsonProperty("players")]      public Dictionary<string, PlayerDto> Players;
        }

        /// <summary>
        /// Used both to read player files and to write them and the aggregate entries; the three
        /// derived fields are written but never read back.
        /// </summary>
        private class PlayerDto
        {
            [JsonProperty("name")]            public string Name;
            [JsonProperty("player_id")]       public long PlayerId;
            [JsonProperty("last_updated")]    public string LastUpdated;
            [JsonProperty("total_meals")]     public int TotalMeals;
            [JsonProperty("distinct_foods")]  public int DistinctFoods;
            [JsonProperty("favourite_food")]  public string FavouriteFood;
            [JsonProperty("food_counts")]     public Dictionary<string, int> FoodCounts;
            [JsonProperty("category_counts")] public Dictionary<string, int> CategoryCounts;
        }
    }
}
