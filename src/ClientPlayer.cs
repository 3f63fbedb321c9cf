/*
 * Represents one connected player in a room: it syncs the name and ready flag and carries room
 * messages to clients as hand-registered ClientRpcs that land in LobbyModule. Each sending method
 * builds its message through sendRpc under a fixed id, and the static constructor registers a
 * handler per id that reads the arguments back in the order they were written. On Start an
 * instance registers with the lobby, and the local one sends its saved name to the server;
 * OnDestroy undoes the registration.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One per connection in a room: carries the player's name and ready state, and the room's messages as ClientRpcs.
/// </summary>
public class ClientPlayer : NetworkBehaviour {
	[SyncVar]
	public string userName;
	[SyncVar]
	public bool isReady;
	/// <summary>
	/// Each id is used both when sending and when registering its handler below, so the two sides
	/// must change together.
	/// </summary>
	static int kRpcStartCountDown = 1010;
	static int kRpcSystemSay = 1011;
	static int kRpcSay = 1012;
	static int kRpcChangeRoomState = 1013;
	static int kRpcKick = 1014;

	LobbyModule lobby { get { return MyApp.instance.lobbyModule; } }

	void Start() {
		if (!isLocalPlayer && isServer && MyApp.instance.myGame) {
			// A connection that reaches the host once its battle has begun is turned away before it joins the room.
			kick(ExpelType.alreadyStarted);
			return;
		}
		lobby.addClientPlayer(this);
		if (isLocalPlayer) {
			lobby.myClientPlayer = this;
			// The name comes from the saved account and reaches the server through the command,
			// which sets the synced userName there.
			CmdSetUserName(MyApp.instance.playerAccount.userName);
		}
	}

	void OnDestroy() {
		// An instance kicked in Start was never added to the lobby, so this check keeps its
		// destruction from touching the list.
		if (!lobby.lobbyPlayerList.Contains(this)) {
			return;
		}
		lobby.removeClientPlayer(this);
		lobby.refreshPlayerListNow = true;
	}

	[Command]
	public void CmdSetUserName(string name) {
		userName = name;
		lobby.onClientPlayerSetUsername(this);
		lobby.refreshPlayerListNow = true;
	}

	/// <summary>
	/// isReady is a SyncVar, so this change reaches the clients only when it is made on the server.
	/// </summary>
	public void setReady(bool b) {
		isReady = b;
		lobby.refreshPlayerListNow = true;
	}

	public void startCountDown(int count) {
		sendRpc(kRpcStartCountDown, "Rpc_onStartCountDown", w => w.Write(count));
	}

	public void systemSay(string str) {
		sendRpc(kRpcSystemSay, "Rpc_onSystemSay", w => w.Write(str));
	}

	public void say(string str) {
		sendRpc(kRpcSay, "Rpc_onPlayerSay", w => w.Write(str));
	}

	public void changeRoomState(string roomName, byte playerCount, byte roundCount, byte robotCount, bool isPrivateGame) {
		// The fields are written in the order the kRpcChangeRoomState handler reads them: a
		// string, three bytes, then a bool.
		sendRpc(kRpcChangeRoomState, "Rpc_onChangeRoomState", w => {
			w.Write(roomName);
			w.Write(playerCount);
			w.Write(roundCount);
			w.Write(robotCount);
			w.Write(isPrivateGame);
		});
	}

	/// <summary>
	/// The kicked player learns why it is dropped, then the server drops its connection.
	/// </summary>
	public void kick(ExpelType expel = ExpelType.kickOut) {
		// The Rpc is sent before the disconnect so the client can still receive the expel reason.
		sendRpc(kRpcKick, "Rpc_onKick", w => w.Write((int)expel));
		connectionToClient.Disconnect();
	}

	void onChangeRoomState(string roomName, byte playerCount, byte roundCount, byte robotCount, bool isPrivateGame) {
		lobby.roomName = roomName;
		lobby.playerCount = playerCount;
		lobby.roundCount = roundCount;
		lobby.robotCount = robotCount;
		lobby.isPrivateGame = isPrivateGame;
		lobby.refreshPlayerListNow = true;
	}

	/// <summary>
	/// Builds the message by hand: a header, the packed rpc id, this object's netId, and then the
	/// caller's arguments, sent on channel 0.
	/// </summary>
	void sendRpc(int hash, string rpcName, Action<NetworkWriter> writeArgs) {
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)2);
		writer.WritePackedUInt32((uint)hash);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writeArgs(writer);
		SendRPCInternal(writer, 0, rpcName);
	}

	static ClientPlayer() {
		RegisterRpcDelegate(typeof(ClientPlayer), kRpcStartCountDown, (obj, reader) => ((ClientPlayer)obj).lobby.onStartCountDown(reader.ReadInt32()));
		RegisterRpcDelegate(typeof(ClientPlayer), kRpcSystemSay, (obj, reader) => ((ClientPlayer)obj).lobby.onSystemSay(reader.ReadString()));
		RegisterRpcDelegate(typeof(ClientPlayer), kRpcSay, (obj, reader) => ((ClientPlayer)obj).lobby.onPlayerSay((ClientPlayer)obj, reader.ReadString()));
		RegisterRpcDelegate(typeof(ClientPlayer), kRpcChangeRoomState, (obj, reader) => ((ClientPlayer)obj).onChangeRoomState(
			reader.ReadString(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadBoolean()));
		RegisterRpcDelegate(typeof(ClientPlayer), kRpcKick, (obj, reader) => {
			// Only the local player stores the reason, so the other clients that receive the same
			// kick leave their lobby expel alone.
			if (((ClientPlayer)obj).isLocalPlayer) {
				((ClientPlayer)obj).lobby.expel = (ExpelType)reader.ReadInt32();
			}
		});
		NetworkCRC.RegisterBehaviour("ClientPlayer", 0);
	}
}
