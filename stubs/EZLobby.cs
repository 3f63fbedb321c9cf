// Stand-in for EZLobby (a Steam lobby library): an in-memory lobby directory; callbacks arrive on a later frame through EZSteam.Update.
using System;
using System.Collections.Generic;
using NATTraversal;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

namespace EZLobby
{
    public class SteamLobbyInfo
    {
        public ulong id;
        public string hostPlayer, name, guid, publicIP, internalIP, version;
        public int playerCountMax, roundCount, playerCount, steamPlayerCount, progress;
        public bool hasHost, isStarted;
        internal string privacy = "public";
        internal int enterResponse = 1;

        internal SteamLobbyInfo copy() { return (SteamLobbyInfo)MemberwiseClone(); }
    }

    public class EZSteam : MonoBehaviour
    {
        public SteamLobby lobby = new SteamLobby();

        void Update() { lobby.deliver(); }
    }

    public class SteamLobby
    {
        public Action<SteamLobbyInfo[]> onGetLobbyList;
        public Action onCreateLobby;
        public Action<SteamLobbyInfo> onJoinInvite;
        public Action<SteamLobbyInfo, int> onEnterLobby;
        public Action onHostLeave;
        public SteamLobbyInfo current { get; private set; }
        bool isOwner;
        List<(float t, Action a)> queued = new List<(float, Action)>();

        public SteamLobby() { SteamLobbyDirectory.last = this; }

        // Steam answers on a later frame: an answer is due once Time.time has moved on, or after one EZSteam update passed (t = -1).
        internal void queue(Action a) { queued.Add((Time.time, a)); }

        internal void deliver()
        {
            var due = queued.FindAll(q => q.t < Time.time);
            queued = queued.FindAll(q => q.t >= Time.time).ConvertAll(q => (-1f, q.a));
            due.ForEach(q => q.a());
        }

        public void createLobby(int maxMembers, string privacy)
        {
            // maxMembers is ignored here, so joinLobby never turns a player away from a full
            // lobby; a Steam lobby is created with that member limit and refuses joins beyond it.
            current = SteamLobbyDirectory.open(new SteamLobbyInfo());
            current.privacy = privacy;
            isOwner = true;
            queue(() => onCreateLobby?.Invoke());
        }

        public void setLobbyData(SteamLobbyInfo info)
        {
            if (isOwner)
            {
                var c = info.copy();
                c.id = current.id;
                c.hasHost = current.hasHost;
                c.steamPlayerCount = current.steamPlayerCount;
                c.privacy = current.privacy;
                SteamLobbyDirectory.lobbies[SteamLobbyDirectory.lobbies.IndexOf(current)] = c;
                current = c;
            }
        }

        public void setRoomMembers(int n) { if (isOwner) current.playerCount = n; }

        public void setRoomStarted(bool b) { if (isOwner) current.isStarted = b; }

        public void setRoundState(int i) { if (isOwner) current.progress = i; }

        public void requestLobbyList(int distanceFilter)
        {
            // distanceFilter is ignored and every public lobby comes back however far away it is,
            // while Steam's lobby distance filter narrows the list by region.
            var list = SteamLobbyDirectory.lobbies.FindAll(l => l.privacy == "public").ConvertAll(l => l.copy()).ToArray();
            queue(() => onGetLobbyList?.Invoke(list));
        }

        public void joinLobby(SteamLobbyInfo info)
        {
            var l = SteamLobbyDirectory.lobbies.Find(x => x.id == info.id);
            var response = l == null ? 2 : l.enterResponse;
            if (response == 1)
            {
                l.steamPlayerCount++;
                current = l;
                isOwner = false;
            }
            var entry = (l ?? info).copy();
            queue(() => onEnterLobby?.Invoke(entry, response));
        }

        public void leaveLobby()
        {
            if (current != null)
            {
                current.steamPlayerCount--;
                if (isOwner)
                {
                    SteamLobbyDirectory.lobbies.Remove(current);
                }
                current = null;
                isOwner = false;
            }
        }
    }

    // Stand-in controls for the other players' Steam clients.
    public static class SteamLobbyDirectory
    {
        internal static List<SteamLobbyInfo> lobbies = new List<SteamLobbyInfo>();
        internal static SteamLobby last;
        static ulong nextId;

        // Another player's room (joining it answers enterResponse).
        public static SteamLobbyInfo open(SteamLobbyInfo info, int enterResponse = 1)
        {
            info.id = ++nextId;
            info.hasHost = true;
            info.steamPlayerCount = Math.Max(info.steamPlayerCount, 1);
            info.enterResponse = enterResponse;
            lobbies.Add(info);
            return info;
        }

        public static void invite(SteamLobbyInfo info)
        {
            var copy = info.copy();
            last.queue(() => last.onJoinInvite?.Invoke(copy));
        }

        public static void hostLeave(SteamLobbyInfo info)
        {
            var l = lobbies.Find(x => x.id == info.id);
            l.hasHost = false;
            if (last.current == l)
            {
                last.queue(() => last.onHostLeave?.Invoke());
            }
        }

        // Clears the directory and the networking stand-ins' shared state.
        public static void reset()
        {
            lobbies.Clear();
            NetworkMatch.all.Clear();
            NATTraversalManager.hosts.Clear();
            NetworkServer.connections.Clear();
            NetworkServer.active = NetworkServer.dontListen = NetworkClient.active = false;
            NetworkManager.clientConnectError = 0;
        }
    }
}
