// Stand-in for the NAT traversal plug-in (NATTraversal): an in-memory matchmaker and punch-through to host guids known to answer.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace NATTraversal
{
    public class NATHelper : MonoBehaviour
    {
        public ulong guid = (ulong)System.Random.Shared.NextInt64(1, long.MaxValue);
    }

    public class NATTraversalManager : NetworkManager
    {
        internal static HashSet<ulong> hosts = new HashSet<ulong>();
        static ulong nextMatchId;
        public string hostExternalIP = "127.0.0.1";
        public string hostInternalIP = "127.0.0.1";
        NATHelper helper;
        MatchDesc myMatch;

        public NATHelper natHelper
        {
            get
            {
                if (!helper)
                {
                    helper = GetComponent<NATHelper>();
                }
                if (!helper)
                {
                    helper = gameObject.AddComponent<NATHelper>();
                }
                return helper;
            }
        }

        // Stand-in: another machine's host with this guid answers punch-through.
        public static void answerPunches(ulong guid)
        {
            hosts.Add(guid);
        }

        public void StartHostAll(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, int eloScore, int requestDomain, Action<CreateMatchResponse> callback)
        {
            myMatch = new MatchDesc();
            myMatch.name = matchName + ":" + natHelper.guid;
            myMatch.maxSize = (int)matchSize;
            myMatch.currentSize = 1;
            myMatch.networkId = (NetworkID)(++nextMatchId);
            NetworkMatch.all.Add(myMatch);
            hosts.Add(natHelper.guid);
            var response = new CreateMatchResponse();
            response.success = true;
            response.networkId = myMatch.networkId;
            callback(response);
            StartHost();
        }

        internal override void onStopHost()
        {
            NetworkMatch.all.Remove(myMatch);
            hosts.Remove(natHelper.guid);
        }

        public void StartClientAll(string externalIP, string internalIP, ulong hostGUID, NetworkID matchID, MatchDesc match, string matchPassword, int eloScore, int requestDomain, bool directConnectOnly)
        {
            if (!hosts.Contains(hostGUID))
            {
                Debug.LogWarning("NAT punch-through failed: ID_NAT_TARGET_NOT_CONNECTED");
                return;
            }
            StartClientConnection();
        }
    }
}
