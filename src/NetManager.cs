/*
 * Bridges the network manager's overrides to plain delegate fields, so LobbyModule listens by
 * assigning them. The overrides call their delegates without a null check, so each delegate must
 * be assigned before its event can arrive. OnServerAddPlayer builds the ClientPlayer object for
 * each new connection.
 */
using System;
using System.Collections.Generic;
using NATTraversal;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

/// <summary>
/// The network manager: turns the manager's callbacks into the events LobbyModule sets, and makes a ClientPlayer
/// for each connection.
/// </summary>
public class NetManager : NATTraversalManager {
	public Action onStartHost;
	public Action<List<MatchDesc>> onListMatch;
	public Action onClientConnect;
	public Action onClientDisconnect;
	public Action onLobbyServerPlayersReady;
	public Action<NetworkConnection> onServerDisconnect;
	public Action<int> onServerError;
	public Action<int> onClientError;

	public override void OnStartHost() {
		onStartHost();
	}

	public override void OnMatchList(ListMatchResponse matchList) {
		onListMatch(matchList.matches);
	}

	public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) {
		// The object stays inactive while the ClientPlayer is added and the object is registered
		// for the connection, and it is activated only after that.
		GameObject go = new GameObject("ClientPlayer");
		go.SetActive(false);
		go.AddComponent<ClientPlayer>();
		NetworkServer.AddPlayerForConnection(conn, go, playerControllerId);
		go.SetActive(true);
	}

	public override void OnClientConnect(NetworkConnection conn) {
		onClientConnect();
	}

	public override void OnClientDisconnect(NetworkConnection conn) {
		onClientDisconnect();
	}

	public override void OnServerDisconnect(NetworkConnection conn) {
		onServerDisconnect(conn);
	}

	public override void OnServerError(NetworkConnection conn, int errorCode) {
		onServerError(errorCode);
	}

	public override void OnClientError(NetworkConnection conn, int errorCode) {
		onClientError(errorCode);
	}

	public string getError(int errorCode) {
		// The code is cast back to NetworkError for its name; a code with no member prints as the
		// number.
		return ((NetworkError)errorCode).ToString();
	}
}
