/*
 * Looks up a loaded BepInEx plugin by GUID in Chainloader.PluginInfos, trying the exact dictionary
 * key first and then a case-insensitive scan. IsLoaded is the yes-or-no form of the same lookup.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;

namespace Fatty
{
    /// <summary>GUID lookups for plugin dependencies: an exact-key fast path,
    /// then one case-insensitive pass for plugins that store keys with
    /// different casing.</summary>
    public static class PluginLookup
    {
        public static bool TryFind(string guid, out PluginInfo info)
        {
            info = null;
            // A null or empty GUID returns false without any lookup.
            if (string.IsNullOrEmpty(guid)) return false;

            if (Chainloader.PluginInfos.TryGetValue(guid, out info) && info != null) return true;

            foreach (KeyValuePair<string, PluginInfo> pair in Chainloader.PluginInfos)
            {
                if (!string.Equals(pair.Key, guid, System.StringComparison.OrdinalIgnoreCase)) continue;
                info = pair.Value;
                // The first case-insensitive match ends the search; if its entry is null the
                // result is false and no other key is checked.
                return info != null;
            }

            // info is always null when the result is false.
            info = null;
            return false;
        }

        public static bool IsLoaded(string guid)
        {
            return TryFind(guid, out _);
        }
    }
}
