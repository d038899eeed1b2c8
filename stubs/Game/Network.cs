// Stand-in for the game's networking (global namespace): ZNet with its peers, routed RPCs
// (ZRoutedRpc), the object database (ZDOMan, ZDO, ZDOID) and the ZDO key hashes (ZDOVars). No
// sockets: a routed RPC aimed at this process runs the handler registered here, one aimed at a peer
// is printed as "rpc -> <peer name> <method> <args...>". Host hooks: ZNet.SetServer, ZNet.AddPeer,
// ZNet.m_uid (this process's id), ZRoutedRpc.Deliver and ZDO.Set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    // Ids: the server process is 1, a client process 2, added peers 100 upward.
    public const long ServerUid = 1;
    public const long ClientUid = 2;

    public static ZNet instance;

    // Host hook: the role the next ZNet starts in (set before the component is added).
    public static bool m_isServer = true;

    // This process's id.
    public long m_uid;
    public List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public long m_nextPeerUid = 100;

    // Host hook.
    public static void SetServer(bool server)
    {
        m_isServer = server;
    }

    // Starts the session: the object database and routed RPCs, and on a client the connection to
    // the server (a ready peer without a character).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        m_uid = m_isServer ? ServerUid : ClientUid;
        ZDOMan.instance = new ZDOMan();
        ZRoutedRpc.instance = new ZRoutedRpc(m_isServer, m_uid);
        if (!m_isServer)
        {
            m_peers.Add(new ZNetPeer { m_uid = ServerUid, m_playerName = "server", m_server = true });
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }

    // Leaves the session.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        m_peers.Clear();
        ZRoutedRpc.instance = null;
        ZDOMan.instance = null;
        instance = null;
    }

    public bool IsServer()
    {
        return m_isServer;
    }

    public List<ZNetPeer> GetPeers()
    {
        return m_peers;
    }

    // On a client, its connection to the server; the server itself has none.
    public ZNetPeer GetServerPeer()
    {
        if (m_isServer)
        {
            return null;
        }
        return m_peers.Find(p => p.m_server);
    }

    public ZNetPeer GetPeer(long uid)
    {
        return m_peers.Find(p => p.m_uid == uid);
    }

    // Host hook: a player joins. The peer is ready and its character's ZDO carries the name and
    // the player id (the peer's uid when none is given).
    public ZNetPeer AddPeer(string name, long playerId = 0)
    {
        long uid = m_nextPeerUid++;
        ZDO character = ZDOMan.instance.CreateNewZDO(uid);
        character.Set(ZDOVars.s_playerName, name);
        character.Set(ZDOVars.s_playerID, playerId != 0 ? playerId : uid);
        var peer = new ZNetPeer { m_uid = uid, m_playerName = name, m_characterID = character.m_uid };
        m_peers.Add(peer);
        return peer;
    }
}

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName = "";
    public ZDOID m_characterID = ZDOID.None;
    public bool m_server;
    public bool m_ready = true;

    public bool IsReady()
    {
        return m_ready;
    }
}

public class ZRoutedRpc
{
    // The target id of a call meant for every process.
    public const long Everybody = 0;

    public static ZRoutedRpc instance;

    public bool m_server;
    public long m_id;
    public Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    public ZRoutedRpc(bool server, long id)
    {
        m_server = server;
        m_id = id;
    }

    public void Register(string name, Action<long> f)
    {
        m_functions[name] = (sender, args) => f(sender);
    }

    public void Register<T1, T2>(string name, Action<long, T1, T2> f)
    {
        m_functions[name] = (sender, args) => f(sender, Arg<T1>(args, 0), Arg<T2>(args, 1));
    }

    // To one process: run here when it is this one, printed when it is a peer; to everybody: every
    // peer and this process.
    public void InvokeRoutedRPC(long targetPeerID, string method, params object[] args)
    {
        if (targetPeerID == m_id)
        {
            HandleRoutedRPC(m_id, method, args);
            return;
        }

        if (targetPeerID == Everybody)
        {
            foreach (ZNetPeer peer in ZNet.instance.GetPeers())
            {
                Send(peer, method, args);
            }
            HandleRoutedRPC(m_id, method, args);
            return;
        }

        ZNetPeer target = ZNet.instance.GetPeer(targetPeerID);
        if (target != null)
        {
            Send(target, method, args);
        }
    }

    // Untargeted: a client sends to the server, the server to everybody.
    public void InvokeRoutedRPC(string method, params object[] args)
    {
        if (m_server)
        {
            InvokeRoutedRPC(Everybody, method, args);
            return;
        }

        ZNetPeer server = ZNet.instance.GetServerPeer();
        if (server != null)
        {
            Send(server, method, args);
        }
    }

    // Host hook: a call arrives from the peer fromUid.
    public void Deliver(long fromUid, string method, params string[] args)
    {
        HandleRoutedRPC(fromUid, method, args);
    }

    public void HandleRoutedRPC(long sender, string method, object[] args)
    {
        if (m_functions.TryGetValue(method, out Action<long, object[]> handler))
        {
            handler(sender, args);
        }
    }

    private static void Send(ZNetPeer peer, string method, object[] args)
    {
        string line = "rpc -> " + peer.m_playerName + " " + method;
        foreach (object arg in args)
        {
            line += " " + Convert.ToString(arg, CultureInfo.InvariantCulture);
        }
        System.Console.WriteLine(line);
    }

    private static T Arg<T>(object[] args, int index)
    {
        object value = args[index];
        if (value is T typed)
        {
            return typed;
        }
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}

public class ZDOMan
{
    public static ZDOMan instance;

    public Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    public uint m_nextID = 1;

    public ZDO GetZDO(ZDOID id)
    {
        return m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }

    // A new object owned by the given user.
    public ZDO CreateNewZDO(long userID)
    {
        var zdo = new ZDO { m_uid = new ZDOID(userID, m_nextID++) };
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }
}

public class ZDO
{
    public ZDOID m_uid;
    public Dictionary<int, string> m_strings = new Dictionary<int, string>();
    public Dictionary<int, long> m_longs = new Dictionary<int, long>();

    public bool IsValid()
    {
        return !m_uid.IsNone();
    }

    public string GetString(int hash, string defaultValue = "")
    {
        return m_strings.TryGetValue(hash, out string value) ? value : defaultValue;
    }

    public long GetLong(int hash, long defaultValue = 0)
    {
        return m_longs.TryGetValue(hash, out long value) ? value : defaultValue;
    }

    public void Set(int hash, string value)
    {
        m_strings[hash] = value;
    }

    public void Set(int hash, long value)
    {
        m_longs[hash] = value;
    }
}

public struct ZDOID
{
    public long UserID;
    public uint ID;

    public static ZDOID None;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone()
    {
        return UserID == 0 && ID == 0;
    }
}

public class ZDOVars
{
    public static int s_playerName = StableHash("playerName");
    public static int s_playerID = StableHash("playerID");

    // FNV-1a over the characters: the same key gives the same hash in every run.
    public static int StableHash(string key)
    {
        uint hash = 2166136261;
        foreach (char c in key)
        {
            hash ^= c;
            hash *= 16777619;
        }
        return (int)hash;
    }
}
