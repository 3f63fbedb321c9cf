// Stand-in for UNet (UnityEngine.Networking): this process is a host with its own client, or a client; ConnectRemoteClient etc. act for the other machines.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class SyncVarAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class CommandAttribute : Attribute { }
    public enum NetworkError { Ok, WrongHost, WrongConnection, WrongChannel, NoResources, BadMessage, Timeout, MessageToLong, WrongOperation, VersionMismatch, CRCMismatch, DNSFailure, UsageError }

    public struct NetworkInstanceId
    {
        public uint Value;
        public NetworkInstanceId(uint value) { Value = value; }
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.Value == b.Value; }
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.Value != b.Value; }
        public override bool Equals(object obj) { return obj is NetworkInstanceId && ((NetworkInstanceId)obj).Value == Value; }
        public override int GetHashCode() { return (int)Value; }
        public override string ToString() { return Value.ToString(); }
    }

    public class NetworkConnection
    {
        public int connectionId;
        internal GameObject player;
        internal bool isReady = true;
        internal NetworkManager manager;

        // The server drops this connection: a remote client's, or, on a client, our own (the remote host drops us).
        public void Disconnect()
        {
            if (this == NetworkServer.localConn) manager.DropLocalClient();
            else manager.DisconnectRemoteClient(this);
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        static uint nextId = 1;
        static Dictionary<uint, NetworkIdentity> live = new Dictionary<uint, NetworkIdentity>();
        public NetworkInstanceId netId { get; private set; }
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }

        /// <summary>
        /// Each identity takes its id from one process-wide counter as soon as it wakes, whether it
        /// is ever spawned or not; in UNet an object gets its netId from the server only when it is
        /// spawned.
        /// </summary>
        void Awake() { live[(netId = new NetworkInstanceId(nextId++)).Value] = this; }
        void OnDestroy() { live.Remove(netId.Value); }
        internal static NetworkIdentity find(uint id) { return live.GetValueOrDefault(id); }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
        static Dictionary<int, (Type type, CmdDelegate func)> rpcs = new Dictionary<int, (Type, CmdDelegate)>();
        NetworkIdentity identity { get { return GetComponent<NetworkIdentity>(); } }
        /// <summary>
        /// True for every behaviour while the server runs, even on an object that was never
        /// spawned; UNet's isServer holds only for objects spawned on an active server.
        /// </summary>
        public bool isServer { get { return NetworkServer.active; } }
        public bool isClient { get { return NetworkClient.active; } }
        public bool isLocalPlayer { get { return identity.isLocalPlayer; } }
        public NetworkConnection connectionToClient { get { return identity.connectionToClient; } }
        public NetworkInstanceId netId { get { return identity.netId; } }
        public uint syncVarDirtyBits { get; private set; }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (!EqualityComparer<T>.Default.Equals(value, fieldValue))
            {
                fieldValue = value;
                syncVarDirtyBits |= dirtyBit;
            }
        }

        public void ClearAllDirtyBits() { syncVarDirtyBits = 0; }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { rpcs[cmdHash] = (invokeClass, func); }

        // Reads the message back and runs it on this process's client only (other players' clients are not here).
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            var reader = new NetworkReader(writer);
            reader.ReadInt16();
            reader.ReadInt16();
            var hash = (int)reader.ReadPackedUInt32();
            var ni = NetworkIdentity.find(reader.ReadNetworkId().Value);
            (Type type, CmdDelegate func) rpc;
            if (ni && NetworkClient.active && rpcs.TryGetValue(hash, out rpc))
            {
                rpc.func((NetworkBehaviour)ni.gameObject.GetComponent(rpc.type), reader);
            }
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public class NetworkWriter
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream); }
        public void Write(short value) { w.Write(value); }
        public void Write(int value) { w.Write(value); }
        public void Write(byte value) { w.Write(value); }
        public void Write(bool value) { w.Write(value); }
        public void Write(float value) { w.Write(value); }
        public void Write(string value) { w.Write(value ?? ""); }
        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

        public void Write(GameObject value)
        {
            var ni = value ? value.GetComponent<NetworkIdentity>() : null;
            WritePackedUInt32(ni ? ni.netId.Value : 0);
        }

        // 7 bits a byte, the high bit set while more follow.
        public void WritePackedUInt32(uint value)
        {
            // The bytes differ from UNet's packed format, which keeps values up to 240 in one
            // byte: here 300 becomes 0xAC (its low seven bits 0x2C plus the continuation flag) and
            // then 0x02, and only ReadPackedUInt32 in this file reads it back.
            for (; value >= 0x80; value >>= 7)
            {
                w.Write((byte)(value | 0x80));
            }
            w.Write((byte)value);
        }

        public byte[] ToArray() { return stream.ToArray(); }
    }

    public class NetworkReader
    {
        BinaryReader r;
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public short ReadInt16() { return r.ReadInt16(); }
        public int ReadInt32() { return r.ReadInt32(); }
        public byte ReadByte() { return r.ReadByte(); }
        public bool ReadBoolean() { return r.ReadBoolean(); }
        public float ReadSingle() { return r.ReadSingle(); }
        public string ReadString() { return r.ReadString(); }
        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = r.ReadByte();
                value |= (uint)(b & 0x7f) << shift;
                if (b < 0x80)
                {
                    return value;
                }
            }
        }

        public GameObject ReadGameObject()
        {
            var ni = NetworkIdentity.find(ReadPackedUInt32());
            return ni ? ni.gameObject : null;
        }
    }

    public static class NetworkCRC
    {
        internal static Dictionary<string, int> scripts = new Dictionary<string, int>();
        public static void RegisterBehaviour(string name, int channel) { scripts[name] = channel; }
    }

    public static class NetworkServer
    {
        public static bool active;
        public static bool dontListen;
        internal static List<NetworkConnection> connections = new List<NetworkConnection>();
        internal static NetworkConnection localConn;

        public static void SetAllClientsNotReady() { connections.ForEach(c => c.isReady = false); }

        /// <summary>
        /// Always succeeds and only records the owner on both sides, spawning nothing, whereas UNet
        /// also spawns the player object on the clients.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var ni = player.GetComponent<NetworkIdentity>();
            ni.connectionToClient = conn;
            ni.isLocalPlayer = conn == localConn;
            conn.player = player;
            return true;
        }
    }

    public static class NetworkClient
    {
        public static bool active;
        /// <summary>
        /// Only clears the flag; UNet also shuts down and removes each client.
        /// </summary>
        public static void ShutdownAll() { active = false; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static int clientConnectError;
        public string networkSceneName;
        public NetworkMatch matchMaker = new NetworkMatch();
        int nextConnId;

        NetworkConnection newLocalConn()
        {
            nextConnId = 0;
            NetworkServer.connections.Clear();
            NetworkServer.connections.Add(NetworkServer.localConn = new NetworkConnection { manager = this });
            return NetworkServer.localConn;
        }

        public void StartHost()
        {
            NetworkServer.active = NetworkClient.active = true;
            var conn = newLocalConn();
            OnStartHost();
            OnServerConnect(conn);
            // OnServerAddPlayer runs straight after OnServerConnect and before OnClientConnect,
            // whereas in UNet it waits for the client's add-player request, which the default
            // OnClientConnect sends; OnStartServer and OnStartClient are never raised here.
            OnServerAddPlayer(conn, 0);
            OnClientConnect(conn);
        }

        public void StopHost()
        {
            OnStopHost();
            onStopHost();
            foreach (var c in NetworkServer.connections.ToArray())
            {
                if (c.player)
                {
                    Destroy(c.player);
                }
            }
            NetworkServer.connections.Clear();
            NetworkServer.active = NetworkClient.active = NetworkServer.dontListen = false;
        }

        internal virtual void onStopHost() { }

        public void StopClient()
        {
            if (NetworkServer.localConn != null && NetworkServer.localConn.player)
            {
                Destroy(NetworkServer.localConn.player);
            }
            if (!NetworkServer.active)
            {
                NetworkClient.active = false;
                NetworkServer.connections.Clear();
            }
        }

        public void StopMatchMaker() { matchMaker = null; }
        /// <summary>
        /// Only records the name: no scene loads and no client is told to change, unlike UNet's
        /// ServerChangeScene.
        /// </summary>
        public void ServerChangeScene(string name) { networkSceneName = name; }

        // Joins a remote host, which spawns our player with the same player-making code (NetworkServer stays inactive).
        protected void StartClientConnection()
        {
            var conn = newLocalConn();
            if (clientConnectError != 0)
            {
                NetworkServer.connections.Clear();
                OnClientError(conn, clientConnectError);
                return;
            }
            NetworkClient.active = true;
            OnServerAddPlayer(conn, 0);
            OnClientConnect(conn);
        }

        // Stand-in: another player's machine connects to this listening host; errorCode != 0 fails it with that server error.
        public NetworkConnection ConnectRemoteClient(int errorCode = 0)
        {
            if (!NetworkServer.active || NetworkServer.dontListen)
            {
                return null;
            }
            var conn = new NetworkConnection();
            conn.connectionId = ++nextConnId;
            conn.manager = this;
            if (errorCode != 0)
            {
                OnServerError(conn, errorCode);
                return null;
            }
            NetworkServer.connections.Add(conn);
            OnServerConnect(conn);
            OnServerAddPlayer(conn, 0);
            return conn;
        }

        // Stand-in: that remote player's machine disconnects (the game's handler removes its player object).
        public void DisconnectRemoteClient(NetworkConnection conn)
        {
            NetworkServer.connections.Remove(conn);
            OnServerDisconnect(conn);
        }

        // Stand-in: the remote host drops this client.
        public void DropLocalClient()
        {
            NetworkClient.active = false;
            OnClientDisconnect(NetworkServer.localConn);
        }

        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        public virtual void OnMatchList(ListMatchResponse matchList) { }
    }
}

namespace UnityEngine.Networking.Match
{
    using UnityEngine.Networking.Types;

    public class MatchDesc
    {
        public string name;
        public int maxSize;
        public int currentSize;
        public NetworkID networkId;
    }

    public class CreateMatchResponse
    {
        public bool success;
        public NetworkID networkId;
        public override string ToString() { return "CreateMatchResponse success: " + success + ", networkId: " + networkId; }
    }

    public class ListMatchResponse
    {
        public List<MatchDesc> matches;
    }

    // The in-memory matchmaker.
    public class NetworkMatch
    {
        internal static List<MatchDesc> all = new List<MatchDesc>();

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, Action<ListMatchResponse> callback)
        {
            // The callback runs before ListMatches returns, whereas Unity's matchmaker answers
            // later from its online service; paging is by whole pages, so page 2 of size 5 with 7
            // matches starts at min(10, 7) = 7 and returns an empty list.
            var found = all.FindAll(m => m.name.Contains(matchNameFilter));
            var start = Math.Min(startPageNumber * resultPageSize, found.Count);
            var response = new ListMatchResponse();
            response.matches = found.GetRange(start, Math.Min(resultPageSize, found.Count - start));
            callback(response);
        }
    }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
}
