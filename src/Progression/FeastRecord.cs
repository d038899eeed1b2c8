/*
 * Holds a player's food and category counts, and turns count maps into a single
 * "key=count,key=count" string and back, escaping the separator characters inside keys.
 */
using BepInEx;
using Fatty.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using System.Runtime.CompilerServices;

namespace Fatty.Progression
{
    internal class FeastRecord
    {
        internal long PlayerId;
        internal string Name = "";
        internal Dictionary<string, int> FoodCounts = new Dictionary<string, int>();
        internal string LastUpdated = "";
        internal Dictionary<string, int> CategoryCounts = new Dictionary<string, int>();
        internal bool Dirty;
    }

    // Counts keys are prefab names. The value format is a compact "key=count,key=count"
    // encoding, where a literal comma, equals sign, or percent inside a key would corrupt the
    // value for the WHOLE player. This keeps both directions robust to odd mod item names.
    internal static class CountsCodec
    {
        /// <summary>
        /// "%" is escaped along with "," and "=" so that a name already containing "%2C" survives:
        /// "a%2C" encodes to "a%252C" and decodes back to "a%2C".
        /// </summary>
        internal static string Encode(string key)
        {
            if (string.IsNullOrEmpty(key)) return key;
            // Keys without any of the three characters are returned as they are, without building
            // a new string.
            if (key.IndexOf('%') < 0 && key.IndexOf(',') < 0 && key.IndexOf('=') < 0) return key;
            var sb = new System.Text.StringBuilder(key.Length + 6);
            foreach (char c in key)
            {
                switch (c)
                {
                    case '%': sb.Append("%25"); break;
                    case ',': sb.Append("%2C"); break;
                    case '=': sb.Append("%3D"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        internal static string Decode(string key)
        {
            if (string.IsNullOrEmpty(key) || key.IndexOf('%') < 0) return key;
            var sb = new System.Text.StringBuilder(key.Length);
            for (int i = 0; i < key.Length; i++)
            {
                // Hex letters are matched case-insensitively. A "%" with fewer than two characters
                // after it, or with an unknown code, is copied literally: "x%2c" decodes to "x,"
                // and "x%4" stays "x%4".
                if (key[i] == '%' && i + 2 < key.Length)
                {
                    string esc = key.Substring(i + 1, 2).ToUpperInvariant();
                    if (esc == "25") { sb.Append('%'); i += 2; continue; }
                    if (esc == "2C") { sb.Append(','); i += 2; continue; }
                    if (esc == "3D") { sb.Append('='); i += 2; continue; }
                }
                sb.Append(key[i]);
            }
            return sb.ToString();
        }

        // Parse a stored value ("key=count,key=count"). Malformed pairs are skipped
        // instead of throwing.
        internal static Dictionary<string, int> Parse(string raw)
        {
            var counts = new Dictionary<string, int>();
            if (string.IsNullOrEmpty(raw)) return counts;
            foreach (var pair in raw.Split(','))
            {
                int eq = pair.IndexOf('=');
                // Parsing "Wolf=3,=2,Bad,Neck=0,Fox=x" keeps only Wolf=3, since an empty key, a
                // missing "=", a zero count and a non-number are all dropped; a repeated key keeps
                // its last count.
                if (eq <= 0 || eq == pair.Length - 1) continue;
                if (int.TryParse(pair.Substring(eq + 1), out int n) && n > 0)
                    counts[Decode(pair.Substring(0, eq))] = n;
            }
            return counts;
        }

        internal static string Serialize(Dictionary<string, int> counts)
        {
            if (counts == null) return null;
            var sb = new System.Text.StringBuilder();
            foreach (var pair in counts)
            {
                if (pair.Value <= 0 || string.IsNullOrEmpty(pair.Key)) continue;
                if (sb.Length > 0) sb.Append(',');
                sb.Append(Encode(pair.Key)).Append('=').Append(pair.Value);
            }
            // An empty or all-zero map serializes to null rather than an empty string, and pairs
            // follow the dictionary's enumeration order.
            return sb.Length == 0 ? null : sb.ToString();
        }
    }
}
