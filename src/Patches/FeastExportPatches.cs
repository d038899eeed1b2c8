/*
 * Harmony postfixes on ZNet drive a server-side export of every player's food counts. Awake
 * registers two routed RPCs once per ZRoutedRpc instance. Update, on a server with export enabled,
 * loads the registry once and then asks peers for snapshots on a short scan and a longer full
 * cycle. On its own timer it merges the host's counts and flushes the registry. Clients answer a
 * request with their serialized food log and category counts. The server rate-limits and
 * size-checks each snapshot, takes the player's identity from the peer, and merges it into
 * FeastRegistry. OnDestroy writes one last time and resets all static state.
 */
using System;
using System.Collections.Generic;
using Fatty.Configuration;
using Fatty.Progression;
using HarmonyLib;
using UnityEngine;

namespace Fatty.Patches;

// Feast export: servers write the feast file from client snapshots.
//
// Each client answers a routed "send me your snapshot" request with its own
// two serialized counts dictionaries, asked when the peer is first seen and
// then periodically. The freshest snapshot is what lands in the file.

[HarmonyPatch]
internal static class FeastExportPatches
{
    /// <summary>
    /// The request RPC carries no payload. The sync RPC carries two strings: the food counts first,
    /// then the category counts.
    /// </summary>
    private const string RpcRequest = "weldevex.fatty.FeastRequest";
    private const string RpcSync = "weldevex.fatty.FeastSync";

    // Payload caps: each snapshot is two CountsCodec-serialized dictionaries.
    private const int MaxPayloadChars = 16 * 1024;
    /// <summary>
    /// Each of the two dictionaries is checked against these caps on its own. Any entry above
    /// MaxCountPerFood rejects that whole dictionary.
    /// </summary>
    private const int MaxDistinctFoods = 2000;
    private const int MaxCountPerFood = 10_000_000;
    // Floor between one peer's handled snapshots on the server.
    private const float MinSecondsBetweenSyncs = 5f;
    // Client-side floor between answered requests.
    private const float MinSecondsBetweenResponses = 15f;
    // Server-side cadence: how often to scan for newly connected users to
    // ask (the periodic full re-ask follows the sync-interval setting).
    private const float PeerScanSeconds = 2f;
    // State lifecycle: ZNet.Awake registers, ZNet.Update carries peer
    // bookkeeping, ZNet.OnDestroy does the final write plus reset.

    private static ZRoutedRpc? _registeredOn;
    private static bool _isServer;
    private static bool _started;
    /// <summary>
    /// Set by any exception during registration or the server tick. Exporting stays false until
    /// OnDestroy, or a registration on a new routed instance, clears it.
    /// </summary>
    private static bool _faulted;
    // Peers already asked this session: first sight asks immediately, the
    // full pass re-asks everyone periodically.
    private static readonly HashSet<long> _asked = new HashSet<long>();
    // Per-peer time of the last handled snapshot.
    private static readonly Dictionary<long, float> _lastSyncHandled = new Dictionary<long, float>();
    private static float _nextPeerScan;
    private static float _nextFullRequest;
    private static float _nextWrite;
    private static float _lastResponse;

    // Export enabled + server + not faulted.
    private static bool Exporting =>
        _isServer && !_faulted && ConfigManager.enableFeastExport is not null && ConfigManager.enableFeastExport.Value;

    [HarmonyPatch(typeof(ZNet), "Awake")]
    [HarmonyPostfix]
    private static void ZNet_Awake_Postfix()
    {
        try
        {
            ZRoutedRpc? routed = ZRoutedRpc.instance;
            // The same routed instance means the handlers are already registered. Registering them
            // again is skipped.
            if (routed is null || ReferenceEquals(routed, _registeredOn))
            {
                return;
            }

            _registeredOn = routed;
            // The server role is captured only here, so Exporting reflects the role at the time of
            // registration.
            _isServer = ZNet.instance != null && ZNet.instance.IsServer();
            _faulted = false;
            _started = false;
            routed.Register(RpcRequest, new Action<long>(OnFeastRequest));
            routed.Register<string, string>(RpcSync, OnFeastSync);
        }
        catch (Exception ex)
        {
            _faulted = true;
            FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Feast Export (registration). Reason: {ex}");
        }
    }

    [HarmonyPatch(typeof(ZNet), "OnDestroy")]
    [HarmonyPostfix]
    private static void ZNet_OnDestroy_Postfix()
    {
        try
        {
            // The flush runs only after a start, so the file is never written before LoadAll has
            // filled the registry.
            if (_started && Exporting)
            {
                FeastRegistry.Flush();
            }
        }
        catch (Exception ex)
        {
            FattyPlugin.Instance.Log.LogWarning($"Fatty: final feast export write failed ({ex.Message}).");
        }
        finally
        {
            // The reset is in finally, so it happens even when the last flush throws.
            _isServer = false;
            _started = false;
            _faulted = false;
            _registeredOn = null;
            _asked.Clear();
            _lastSyncHandled.Clear();
            _lastResponse = 0f;
            FeastRegistry.Reset();
        }
    }

    [HarmonyPatch(typeof(ZNet), "Update")]
    [HarmonyPostfix]
    private static void ZNet_Update_Postfix()
    {
        if (!Exporting)
        {
            // Clearing _started means that turning export back on runs LoadAll again and sets up
            // fresh timers.
            _started = false;
            return;
        }

        try
        {
            float now = Time.realtimeSinceStartup;
            if (!_started)
            {
                _started = true;
                FeastRegistry.LoadAll();
                _nextPeerScan = now;
                _nextFullRequest = now;
                // The peer scan and the first full request happen on this same tick. The first
                // write comes one export interval later.
                _nextWrite = now + ConfigManager.feastExportIntervalSeconds.Value;
                _asked.Clear();
                FattyPlugin.Instance.Log.LogInfo($"Fatty: feast export ON - writing {FeastRegistry.AggregatePath} every " +
                                                 $"{ConfigManager.feastExportIntervalSeconds.Value}s, asking clients every " +
                                                 $"{ConfigManager.feastSyncIntervalSeconds.Value}s.");
            }

            if (now >= _nextPeerScan)
            {
                _nextPeerScan = now + PeerScanSeconds;
                // For example, with a 300 s sync interval, peers that are new are asked within
                // about 2 s, and everyone is asked again every 300 s.
                bool full = now >= _nextFullRequest;
                if (full)
                {
                    _nextFullRequest = now + ConfigManager.feastSyncIntervalSeconds.Value;
                }

                RequestSnapshots(full);
            }

            if (now >= _nextWrite)
            {
                _nextWrite = now + ConfigManager.feastExportIntervalSeconds.Value;
                // The hosting player's own counts are merged before writing.
                CaptureLocalPlayer();
                FeastRegistry.Flush();
            }
        }
        catch (Exception ex)
        {
            // Any exception stops the export for the rest of the session. Every later tick then
            // takes the early return above.
            _faulted = true;
            FattyPlugin.Instance.Log.LogError($"Fatty Mod: Feature Lost - Feast Export (server tick). Reason: {ex}");
        }
    }

    // Ask every connected, ready peer. A full pass re-asks everyone; a routine
    // pass asks only peers new since the last one.
    private static void RequestSnapshots(bool full)
    {
        List<ZNetPeer>? peers = ZNet.instance?.GetPeers();
        if (peers is null)
        {
            return;
        }

        HashSet<long> live = new HashSet<long>();
        foreach (ZNetPeer peer in peers)
        {
            // Peers that are not ready are also left out of live, so they lose their asked mark
            // and their rate-limit entry until they become ready.
            if (peer is null || !peer.IsReady())
            {
                continue;
            }

            live.Add(peer.m_uid);
            if (full || !_asked.Contains(peer.m_uid))
            {
                _asked.Add(peer.m_uid);
                ZRoutedRpc.instance!.InvokeRoutedRPC(peer.m_uid, RpcRequest);
            }
        }

        // A peer that leaves and reconnects is treated as new and is asked again on the next scan.
        _asked.IntersectWith(live);
        PruneRateLimiter(live);
    }

    // The hosting player's data is a player record too.
    private static void CaptureLocalPlayer()
    {
        Player? local = Player.m_localPlayer;
        if (local == null)
        {
            return;
        }

        string name = local.GetPlayerName();
        if (!FeastRegistry.IsUsableName(name))
        {
            return;
        }

        // Merges the same two stores a client would send, so the host's record has the same shape
        // as a client's.
        FeastRegistry.Merge(name, local.GetPlayerID(), FoodLifetimeLog.Load(local), MilestoneStore.Load(local));
    }

    // Client answers a request that came from this session's server.
    private static void OnFeastRequest(long sender)
    {
        try
        {
            Player? local = Player.m_localPlayer;
            if (local == null)
            {
                return;
            }

            // Accepted only from this session's server.
            ZNetPeer? serverPeer = ZNet.instance?.GetServerPeer();
            if (serverPeer is null || serverPeer.m_uid != sender)
            {
                return;
            }

            float now = Time.realtimeSinceStartup;
            // A _lastResponse of 0 means no reply has been sent yet. With replies at 10 s, a
            // request at 20 s is ignored and one at 25 s is answered.
            if (_lastResponse > 0f && now - _lastResponse < MinSecondsBetweenResponses)
            {
                return;
            }

            _lastResponse = now;
            // A dictionary that serializes to null is sent as an empty string, so the RPC always
            // carries two strings.
            string foods = CountsCodec.Serialize(FoodLifetimeLog.Load(local)) ?? "";
            string categories = CountsCodec.Serialize(MilestoneStore.Load(local)) ?? "";
            ZRoutedRpc.instance!.InvokeRoutedRPC(RpcSync, foods, categories);
        }
        catch (Exception ex)
        {
            FattyPlugin.Instance.Log.LogWarning($"Fatty: feast snapshot could not be sent ({ex.Message}).");
        }
    }

    // Server intake. Identity comes from the peer (and its ZDO), never from
    // the data payload.
    private static void OnFeastSync(long sender, string foods, string categories)
    {
        try
        {
            if (!Exporting)
            {
                return;
            }

            // This handler is also registered on clients, and this check makes every non-server
            // ignore the RPC.
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }

            float now = Time.realtimeSinceStartup;
            // For example, a snapshot handled at 100 s causes one at 103 s to be dropped, while
            // one at 106 s is processed.
            if (_lastSyncHandled.TryGetValue(sender, out float lastHandled) && now - lastHandled < MinSecondsBetweenSyncs)
            {
                return; // too soon: refuse before the parse cost.
            }

            // Count every snapshot, even ones failing validation below.
            _lastSyncHandled[sender] = now;

            // A null category string is allowed and merges as an empty map. A null or oversized
            // food string rejects the snapshot.
            if (foods is null || foods.Length > MaxPayloadChars)
            {
                return;
            }

            if (categories is not null && categories.Length > MaxPayloadChars)
            {
                return;
            }

            ZNetPeer? peer = ZNet.instance.GetPeer(sender);
            if (peer is null)
            {
                return;
            }

            ResolveIdentity(peer, out string playerName, out long playerId);
            if (!FeastRegistry.IsUsableName(playerName))
            {
                // Removing the peer from _asked means the next 2 s scan asks again. The client may
                // still ignore that request because of its own 15 s limit.
                _asked.Remove(sender); // nameless for now — ask again on the next scan.
                return;
            }

            Dictionary<string, int>? foodCounts = ParseChecked(foods);
            if (foodCounts is null)
            {
                return; // over-cap — drop the whole payload.
            }

            // Category counts that break a cap become an empty map. The food counts that passed
            // are still merged.
            Dictionary<string, int>? categoryCounts = ParseChecked(categories ?? "") ?? new Dictionary<string, int>();
            FeastRegistry.Merge(playerName, playerId, foodCounts, categoryCounts);
            if (ConfigManager.debugMode.Value)
            {
                FattyPlugin.Instance.Log.LogInfo($"Fatty: feast snapshot from {playerName} - {foodCounts.Count} distinct food(s).");
            }
        }
        catch (Exception ex)
        {
            FattyPlugin.Instance.Log.LogWarning($"Fatty: feast snapshot from sender {sender} was rejected ({ex.Message}).");
        }
    }

    // Null on any over-cap condition — the caller drops the whole payload.
    private static Dictionary<string, int>? ParseChecked(string serialized)
    {
        Dictionary<string, int> parsed = CountsCodec.Parse(serialized);
        // The caps are checked only after the whole string has been parsed. MaxPayloadChars is
        // what limits that parse cost.
        if (parsed.Count > MaxDistinctFoods)
        {
            return null;
        }

        foreach (int count in parsed.Values)
        {
            if (count > MaxCountPerFood)
            {
                return null;
            }
        }

        return parsed;
    }

    // The client's name and id come from its own player ZDO when available.
    private static void ResolveIdentity(ZNetPeer peer, out string name, out long playerId)
    {
        // With no character, or no valid ZDO, the peer's own name is used and the id is 0.
        name = peer.m_playerName;
        playerId = 0;
        if (peer.m_characterID.IsNone())
        {
            return;
        }

        ZDO? zdo = ZDOMan.instance?.GetZDO(peer.m_characterID);
        if (zdo is null || !zdo.IsValid())
        {
            return;
        }

        // An empty name in the ZDO keeps the peer's name. The id is read either way and is 0 when
        // missing.
        string zdoName = zdo.GetString(ZDOVars.s_playerName, "");
        if (!string.IsNullOrEmpty(zdoName))
        {
            name = zdoName;
        }

        playerId = zdo.GetLong(ZDOVars.s_playerID, 0L);
    }

    // Departed peers leave the rate-limit table.
    private static void PruneRateLimiter(HashSet<long> live)
    {
        if (_lastSyncHandled.Count == 0)
        {
            return;
        }

        // The departed ids are collected first, because a Dictionary cannot be changed while its
        // Keys are being enumerated.
        List<long>? gone = null;
        foreach (long uid in _lastSyncHandled.Keys)
        {
            if (!live.Contains(uid))
            {
                (gone ??= new List<long>()).Add(uid);
            }
        }

        if (gone is null)
        {
            return;
        }

        foreach (long uid in gone)
        {
            _lastSyncHandled.Remove(uid);
        }
    }
}
