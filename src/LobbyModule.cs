/*
 * Runs the multiplayer room flow for both Steam lobbies and Unity networking: hosting, listing,
 * joining, the ready check, the start countdown, room chat and leaving. start() registers the
 * private handlers as callbacks on net and steam.lobby, so most methods here run when those
 * objects raise events rather than being called directly. A hosted room goes StartHost, then
 * onStartHost, then createLobby, then onCreateLobby publishes the settings. A join goes joinMatch,
 * then onEnterLobby, then StartClientAll, then onClientConnect. lobbyPlayerList, robotCount,
 * playerCount, isInRoom, isResetingNet and the countdown flags are shared across these handlers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EZLobby;
using LitJson;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;


public class LobbyModule : ModuleBase
{
    /// <summary>
    /// Holds a UIPageName value as an int; backToLobby compares it against casts of that enum to
    /// decide where to return.
    /// </summary>
    public int lastPage;
    /// <summary>
    /// Newline-separated log of all chat and system lines; it is replaced with a new builder
    /// whenever a room is entered or closed.
    /// </summary>
    public StringBuilder chatString = new StringBuilder();

    public string roomName;
    public int robotCount;
    public int roundCount;
    public int playerCount;
    public bool isPrivateGame;
    public int singleAILevel;
    public int singlePlayerCount;
    public ExpelType expel;
    /// <summary>
    /// Passed unchanged to steam.lobby.requestLobbyList by listMatch.
    /// </summary>
    public int distanceFilter	= 2;
    public List<ClientPlayer> lobbyPlayerList = new List<ClientPlayer>();
    public List<RoomInfo> roomInfoList = new List<RoomInfo>();
    public bool isInRoom;
    public bool isInFinalPage;
    /// <summary>
    /// Set while the host is counting down; cleared on the -1 step and by closeRoom.
    /// </summary>
    bool _isStartCountDown;
    /// <summary>
    /// Stays true for one second after the -1 step, so isStartCountDown() still reports true just
    /// after the scene change begins.
    /// </summary>
    bool _isStartCountDownDelay;
    /// <summary>
    /// Seconds the host has spent in the countdown, advanced by updateCountDown.
    /// </summary>
    float startCountTime;
    /// <summary>
    /// True while the network is being reset by starting and then stopping a host; the connect and
    /// disconnect handlers ignore events during that time.
    /// </summary>
    public bool isResetingNet;
    public bool isRoomListRefreshing;
    public bool isQuickMath;
    public ClientPlayer myClientPlayer;


    /// <summary>
    /// Set by other code to ask for one refreshPlayerList call on the next update, after which it
    /// is cleared.
    /// </summary>
    public bool refreshPlayerListNow;

    public bool isStartCountDown()
    {
        return _isStartCountDown || _isStartCountDownDelay;
    }

    /// <summary>
    /// Host only. With the debug skip flag the scene changes at once; otherwise the lobby is marked
    /// started and step 3 is sent through the local player, and updateCountDown sends the later
    /// steps.
    /// </summary>
    public void startCountDown()
    {
        if (isServer)
        {
			if(DebugModule.info.skipCountdown)
			{
				startGame();
			}
			else
			{
				steam.lobby.setRoomStarted(true);
				_isStartCountDown = true;
				startCountTime = 0;
				myClientPlayer.startCountDown(3);
			}
        }
    }

    /// <summary>
    /// Reacts to each countdown step. -1 ends the countdown but holds the delay flag for one
    /// second; 3 to 0 show the number and play a clock sound, and after 0 the UI hides 1.1 seconds
    /// later.
    /// </summary>
    public void onStartCountDown(int count)
    {
        if (count == -1)
        {
            _isStartCountDownDelay = true;
            invoke(()=> { _isStartCountDownDelay = false; }, 1);
            _isStartCountDown = false;
            return;
        }
        _isStartCountDown = true;
        var countDownUI = ui.getUI<StartCountDownUI>();
        countDownUI.setCountDown(count);
        countDownUI.show();
        if (count == 0)
        {
            invoke(() => { countDownUI.hide(); }, 1.1f);

        }
        soundMod.play(new SoundRequest("system_custom_clock"));
    }

    public void startGame()
    {
        net.ServerChangeScene("PlayScene");
    }

    /// <summary>
    /// Tutor mode leaves the room and returns to the main menu. The solo-robot tutor and single
    /// modes first record that the first game is done and save it. All modes other than tutor then
    /// show and play the final result and hide the in-game UI.
    /// </summary>
    public void endGame()
    {
        if(myApp.gameMode == GameMode.tutor)
        {
            closeRoom();
            ui.switchPage(UIPageName.MainMenu);
            myApp.tutorModule.checkPlayTutor2();
        }
        else if (myApp.gameMode == GameMode.tutorSoloRobot ||
            myApp.gameMode == GameMode.single)
        {
            myApp.tutorModule.isFirstGame = false;
            myApp.tutorModule._save();
            FinalResultUI finalResult = ui.getUI<FinalResultUI>();
            finalResult.reset();
            finalResult.show();
            finalResult.play();
            ui.showInGameUI(false);
        }
        else
        {
            FinalResultUI finalResult = ui.getUI<FinalResultUI>();
            finalResult.reset();
            finalResult.show();
            finalResult.play();
            ui.showInGameUI(false);
        }
    }

    public void kickPlayer(ClientPlayer player)
    {
        player.kick();
    }

    public void changeRoom(int i)
    {
        steam.lobby.setRoundState(i);
    }

    public void resetLobby()
    {
    }

    public void startQuickMatch()
    {

    }

    public void stopQuickMatch()
    {
    }

    public void refreshRoomList()
    {
    }

    /// <summary>
    /// Linear search of the lobby list by server-side connection id; returns null when no entry
    /// matches.
    /// </summary>
    public ClientPlayer getClientPlayer(int connectionId)
    {
        foreach (var i in lobbyPlayerList)
        {
            if (i.connectionToClient.connectionId == connectionId)
            {
                return i;
            }
        }
        return null;
    }

    /// <summary>
    /// Registers every network and Steam lobby callback this class handles, then loads the
    /// single-mode settings (AI level defaults to 0, player count to 4) and starts with an empty
    /// chat log.
    /// </summary>
    protected override void start()
    {
        base.start();

        net.onStartHost = onStartHost;
        net.onListMatch = onListMatch;
        net.onClientConnect = onClientConnect;
        net.onClientDisconnect = onClientDisconnect;
        net.onLobbyServerPlayersReady = onLobbyServerPlayersReady;
        net.onServerDisconnect = onServerDisconnect;
        net.onServerError = onServerError;
        net.onClientError = onClientError;

        steam.lobby.onGetLobbyList = onGetLobbyList;
        steam.lobby.onCreateLobby = onCreateLobby;
        steam.lobby.onJoinInvite = onJoinInvite;
        steam.lobby.onEnterLobby = onEnterLobby;
        steam.lobby.onHostLeave = onHostLeave;

        singleAILevel = myApp.saveModule.read("singleAILevel", 0);
        singlePlayerCount = myApp.saveModule.read("singlePlayerCount", 4);

        ui.getUI<RoomCharUI>().clearChatText();
        ui.getUI<InGameChatUI>().clearChatText();
        chatString = new StringBuilder();
    }
    void onServerError(int errorCode)
    {
        var text = "Server Error:" + net.getError(errorCode);
        var warning = ui.getUI<WarningUI>();
        warning.set(text, (int)WarningType.confirm);
        warning.show();
    }

    void onClientError(int errorCode)
    {
        var text = "Client Error:" + net.getError(errorCode);
        var warning = ui.getUI<WarningUI>();
        warning.set(text, (int)WarningType.confirm);
        warning.show();
    }

    /// <summary>
    /// Handles a pending player list refresh before advancing the countdown, so a refresh that
    /// starts the countdown is counted from this frame.
    /// </summary>
    protected override void update()
    {
        base.update();
        if (refreshPlayerListNow)
        {
            refreshPlayerList();
            refreshPlayerListNow = false;
        }
        this.updateCountDown();
    }


    /// <summary>
    /// Only the host in a room advances the timer. Each step fires once, when the time crosses a
    /// whole second: at 1s step 2, at 2s step 1, at 3s step 0, and at 4s step -1 followed by the
    /// scene change.
    /// </summary>
    public void updateCountDown()
    {
        if (isInRoom && isServer && _isStartCountDown)
        {
            var oldCountTime = startCountTime;
            startCountTime += Time.deltaTime;
            if (oldCountTime < 1 && startCountTime >= 1)
            {
                myClientPlayer.startCountDown(2);
            }
            else if (oldCountTime < 2 && startCountTime >= 2)
            {
                myClientPlayer.startCountDown(1);
            }
            else if (oldCountTime < 3 && startCountTime >= 3)
            {
                myClientPlayer.startCountDown(0);
            }
            else if (oldCountTime < 4 && startCountTime >= 4)
            {
                myClientPlayer.startCountDown(-1);
                this.startGame();
            }
        }
    }

    public void addClientPlayer(ClientPlayer cp)
    {
        lobbyPlayerList.Add(cp);
    }

    /// <summary>
    /// Other players' arrival is announced in chat with a sound once their user name is known; the
    /// local player gets no announcement.
    /// </summary>
    public void onClientPlayerSetUsername(ClientPlayer cp)
    {
        if (!cp.isLocalPlayer)
        {
            var request = new SoundRequest();
            request.name = "system_custom_playerEnter";
            soundMod.play(request);
            var enterStr = string.Format(getStr("ui_lobby_play_join"), cp.userName);
            onSystemSay(enterStr);
        }
    }

    /// <summary>
    /// Removes the player from the list first; for a remote player, then plays the leave sound and
    /// posts the exit line.
    /// </summary>
    public void removeClientPlayer(ClientPlayer cp)
    {
        lobbyPlayerList.Remove(cp);
        if (!cp.isLocalPlayer)
        {
            var request = new SoundRequest();
            request.name = "system_custom_playerLeave";
            soundMod.play(request);

            var exitStr = string.Format(getStr("ui_lobby_play_exit"), cp.userName);
            onSystemSay(exitStr);
        }
    }

    /// <summary>
    /// Skipped during a network reset. Otherwise the running game is told about the disconnect, if
    /// one exists, and the matching ClientPlayer component is destroyed.
    /// </summary>
    void onServerDisconnect(NetworkConnection conn)
    {
        if (isResetingNet)
        {
            return;
        }
        MyGame myGame = MyApp.instance.myGame;
        if (myGame)
        {
            myGame.prepareModule.onPlayerDisconnect(conn);
        }
        var player = getClientPlayer(conn.connectionId);
        if (player)
        {
            Destroy(player);
        }
    }

    /// <summary>
    /// During a network reset this host exists only to be torn down: clients are marked not ready
    /// and the host stopped after 0.2s, and the reset flag is cleared after 0.4s. Otherwise, only
    /// normal mode opens an 8-slot Steam lobby, either friends-only or public.
    /// </summary>
    void onStartHost()
    {
        if (isResetingNet)
        {
            invoke(() =>
            {
                NetworkServer.SetAllClientsNotReady();
                net.StopHost();
            }, 0.2f);
            invoke(() => { isResetingNet = false; }, 0.4f);
            return;
        }
        var privateStatus = "public";
        if (isPrivateGame)
        {
            privateStatus = "friendsOnly";
        }

        if (MyApp.instance.gameMode == GameMode.normal)
        {

            steam.lobby.createLobby(8, privateStatus);

        }
    }

    /// <summary>
    /// Ignored during a reset, while a game object exists, or during or just after the countdown.
    /// Normal mode shows the lobby page; single and tutor modes load the play scene directly.
    /// </summary>
    void onClientConnect()
    {
        if (isResetingNet)
        {
            return;
        }
        if (myGame)
        {
            return;
        }
        if(_isStartCountDown || _isStartCountDownDelay)
        {
            return;
        }
        if (MyApp.instance.gameMode == GameMode.normal)
        {
			ui.switchPage(UIPageName.Lobby);
        }
        else
        {
            net.ServerChangeScene("PlayScene");
        }
        isInRoom = true;

        ui.getUI<RoomCharUI>().clearChatText();
        ui.getUI<InGameChatUI>().clearChatText();
        chatString = new StringBuilder();
    }

    /// <summary>
    /// Leaves the room first, which clears isInRoom, so the backToLobby call below always takes its
    /// lastPage branch. On the final result page only a chat line is posted; elsewhere a warning
    /// that matches the expel reason is shown.
    /// </summary>
    void onClientDisconnect()
    {
        Debug.Log("disconnect");
        if (isResetingNet)
        {
            return;
        }
        this.closeRoom();

        if (isInFinalPage)
        {
            onSystemSay(getStr("ui_lobby_inFinalPage_roomClose"));
        }
        else
        {
            if (expel == ExpelType.disconnect)
            {
                var warning = ui.getUI<WarningUI>();
                warning.set(getStr("ui_roomList_room_closed"), (int)WarningType.confirm);
                warning.show();
            }
            else if (expel == ExpelType.kickOut)
            {
                var warning = ui.getUI<WarningUI>();
                warning.set(getStr("ui_roomList_been_kick_out"), (int)WarningType.confirm);
                warning.show();
            }
            else if (expel == ExpelType.alreadyStarted)
            {
                var warning = ui.getUI<WarningUI>();
                warning.set(getStr("ui_warning_gameAlreadyStart"), (int)WarningType.confirm);
                warning.show();
            }
            this.backToLobby();
        }
    }

    /// <summary>
    /// Writes the roomName parameter, not the field of the same name; the counts come from the
    /// fields.
    /// </summary>
    public void saveCreateRoomSetting(string roomName)
    {
        myApp.saveModule.write("lobby_roomName", roomName);
        myApp.saveModule.write("lobby_playerCount", playerCount);
        myApp.saveModule.write("lobby_roundCount", roundCount);
    }

    /// <summary>
    /// Defaults when nothing is saved: empty name, 4 players, 3 rounds.
    /// </summary>
    public void loadCreateRoomSetting()
    {
        roomName = myApp.saveModule.read("lobby_roomName", string.Empty);
        playerCount = myApp.saveModule.read("lobby_playerCount", 4);
        roundCount = myApp.saveModule.read("lobby_roundCount", 3);
    }
    /// <summary>
    /// dontListen keeps the local host from accepting remote connections; onStartHost then skips
    /// the Steam lobby because the mode is not normal.
    /// </summary>
    public void startSingleMode(GameMode gameMode)
    {
        myApp.gameMode = gameMode;
        NetworkServer.dontListen = true;
        net.StartHost();
    }

    /// <summary>
    /// Packs the match name as "host,room,rounds", for example "host,MyRoom,3"; onListMatch splits
    /// it back apart.
    /// </summary>
    public void createMatch()
    {
        myApp.gameMode = GameMode.normal;
        var matchName = string.Format("{0},{1},{2}", myApp.playerAccount.userName, roomName, roundCount);
        net.StartHostAll(matchName, (uint)playerCount, true, string.Empty, 0, 0, onCreateMatchResponse);
    }

    void onCreateMatchResponse(CreateMatchResponse response)
    {
        Debug.Log(response);
    }

    public void onNATPunchFaild()
    {
        WarningUI warning = ui.getUI<WarningUI>();
        warning.set(getStr("ui_warning_natPunchFaild"), (int)WarningType.confirm);
        warning.show();
        steam.lobby.leaveLobby();
        ui.getUI<RoomListUI>().enableJoinButton();
    }

    /// <summary>
    /// Publishes the room settings and the host's addresses on the Steam lobby. The NAT guid is
    /// stored as a string, and onEnterLobby parses it back with ulong.Parse; the member count
    /// includes robots.
    /// </summary>
    void onCreateLobby()
    {
        SteamLobbyInfo info = new SteamLobbyInfo();
        info.hostPlayer = myApp.playerAccount.userName;
        info.name = roomName;
        info.playerCountMax = playerCount;
        info.roundCount = roundCount;
        info.guid = net.natHelper.guid.ToString();
        info.publicIP = net.hostExternalIP;
        info.internalIP = net.hostInternalIP;
        info.version = myApp.gameVersion;

        steam.lobby.setLobbyData(info);
        steam.lobby.setRoomMembers(lobbyPlayerList.Count + robotCount);
    }

    public void listMatch()
    {
        steam.lobby.requestLobbyList(distanceFilter);
    }

    /// <summary>
    /// Rebuilds the room list. Unless the debug flag shows all rooms, it drops entries with neither
    /// name nor host, entries with a zero player count, the test room name, and rooms from another
    /// game version. The list is sorted by progress, then by name, so rooms not yet started
    /// (progress 0) come first.
    /// </summary>
    void onGetLobbyList(SteamLobbyInfo[] lobbyInfoArr)
    {
        roomInfoList.Clear();
        for (int i = 0; i < lobbyInfoArr.Length; i++)
        {
            var info = lobbyInfoArr[i];
            var rm = new RoomInfo();
            rm.lobbyInfo = info;
            if (!DebugModule.info.showAllRoom)
            {
                if (string.IsNullOrEmpty(info.name) && string.IsNullOrEmpty(info.hostPlayer))
                {
                    continue;
                }
                if (info.steamPlayerCount == 0 || info.playerCount == 0)
                {
                    continue;
                }
                if (!DebugModule.info.showTestRoom &&  info.name == "admin test")
                {
                    continue;
                }
                if (info.version != MyApp.instance.gameVersion)
                {
                    continue;
                }
            }
            rm.name = info.name;
            rm.hostPlayer = info.hostPlayer;
            rm.playerCount = info.playerCount;
            rm.playerCountMax = info.playerCountMax;
            rm.roundCount = info.roundCount;
            rm.progress = info.progress;
            roomInfoList.Add(rm);
        }
        roomInfoList.Sort((x, y) =>
        {
            if (x.progress == y.progress)
            {
                return x.name.CompareTo(y.name);
            }
            return x.progress.CompareTo(y.progress);
        });

        ui.getUI<RoomListUI>().refresh();
    }

    /// <summary>
    /// Takes the part of the name before ':' and splits it on commas. If there is no ':', Substring
    /// receives -1 and throws; the catch keeps the entry with its full raw name and zero counts.
    /// </summary>
    void onListMatch(List<MatchDesc> matches)
    {
        roomInfoList.Clear();
        for (int i = 0; i < matches.Count; i++)
        {
            var match = matches[i];
            var rm = new RoomInfo();
            rm.match = match;
            var name = match.name;
            rm.name = match.name;
            try
            {
                name = name.Substring(0, name.IndexOf(":"));
                var str = name.Split(',');
                rm.hostPlayer = str[0];
                rm.name = str[1];
                rm.playerCountMax = match.maxSize;
                rm.playerCount = match.currentSize;
                rm.roundCount = int.Parse(str[2]);
            }
            catch (Exception)
            {
            }
            roomInfoList.Add(rm);
        }

        ui.getUI<RoomListUI>().refresh();
    }
    public void joinMatch(RoomInfo roomInfo)
    {
        var info = roomInfo.lobbyInfo;
        steam.lobby.joinLobby(info);
    }

    /// <summary>
    /// On a successful entry, a lobby with no host, one already started, or one that is full is
    /// left again with a warning and the join button is re-enabled. Otherwise the client connects
    /// using the published IPs and guid. On any failed entry the lobby is also left.
    /// </summary>
    void onEnterLobby(SteamLobbyInfo lobbyInfo, int steamError)
    {
        if (steamError == ((int)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess))
        {
            if (!lobbyInfo.hasHost)
            {
                WarningUI warning = ui.getUI<WarningUI>();
                warning.set(getStr("ui_warning_roomClosed"), (int)WarningType.confirm);
                warning.show();
                ui.getUI<RoomListUI>().enableJoinButton();
                steam.lobby.leaveLobby();
                return;
            }
            else if (lobbyInfo.isStarted)
            {
                WarningUI warning = ui.getUI<WarningUI>();
                warning.set(getStr("ui_warning_gameAlreadyStart"), (int)WarningType.confirm);
                warning.show();
                ui.getUI<RoomListUI>().enableJoinButton();
                steam.lobby.leaveLobby();
                return;
            }
            else if (lobbyInfo.playerCount >= lobbyInfo.playerCountMax)
            {
                WarningUI warning = ui.getUI<WarningUI>();
                warning.set(getStr("ui_roomList_error_full_up"), (int)WarningType.confirm);
                warning.show();
                ui.getUI<RoomListUI>().enableJoinButton();
                steam.lobby.leaveLobby();
                return;
            }
            else
            {
                net.StartClientAll(lobbyInfo.publicIP,
                    lobbyInfo.internalIP,
                    ulong.Parse(lobbyInfo.guid),
                    NetworkID.Invalid,
                    null,
                    string.Empty,
                    0,
                    0,
                    false);
            }

        }
        else
        {
            if (steamError == ((int)EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist))
            {
                WarningUI warning = ui.getUI<WarningUI>();
                warning.set(getStr("ui_warning_roomClosed"), (int)WarningType.confirm);
                warning.show();
                ui.getUI<RoomListUI>().enableJoinButton();
            }
            else
            {
                WarningUI warning = ui.getUI<WarningUI>();
                warning.set(getStr("Enter Steam Lobby Error : " + steamError), (int)WarningType.confirm);
                warning.show();
                ui.getUI<RoomListUI>().enableJoinButton();
            }
            steam.lobby.leaveLobby();
        }
    }

    void onJoinInvite(SteamLobbyInfo lobbyInfo)
    {
        steam.lobby.joinLobby(lobbyInfo);
    }

    /// <summary>
    /// Handled like a lost client connection, so the room closes and the same warnings and page
    /// change apply.
    /// </summary>
    void onHostLeave()
    {
        onClientDisconnect();
    }

    /// <summary>
    /// Sends through the local ClientPlayer; the log and UI are updated in onSystemSay, not here.
    /// </summary>
    public void systemSay(string str)
    {
        myClientPlayer.systemSay(str);
    }

    /// <summary>
    /// The first line goes in without a leading newline; each later line starts with one. Both chat
    /// UIs get only the new line.
    /// </summary>
    public void onSystemSay(string str)
    {
        if (chatString.Length == 0)
        {
            chatString.Append(str);
        }
        else
        {
            chatString.Append("\n" + str);
        }
        ui.getUI<RoomCharUI>().onChatTextChange(str);
        ui.getUI<InGameChatUI>().onChatTextChange(str);

        SoundRequest request = new SoundRequest();
        request.name = "system_dialogueBubble_use";
        soundMod.play(request);
    }

    public void say(string str)
    {
        myClientPlayer.say(str);
    }

    /// <summary>
    /// The same format is used for the log and the UI line; player chat plays the bubble sound at a
    /// fixed 1.5 pitch, unlike system lines.
    /// </summary>
    public void onPlayerSay(ClientPlayer player, string str)
    {
        var name = player.userName;
        var finalStr = string.Format("{0} : {1}", name, str);
        if (chatString.Length == 0)
        {
            chatString.AppendFormat("{0} : {1}", name, str);
        }
        else
        {
            chatString.AppendFormat("\n{0} : {1}", name, str);
        }

        ui.getUI<RoomCharUI>().onChatTextChange(finalStr);
        ui.getUI<InGameChatUI>().onChatTextChange(finalStr);

        SoundRequest request = new SoundRequest();
        request.name = "system_dialogueBubble_use";
        request.pitch = 1.5f;
        request.floatPitch = false;
        soundMod.play(request);
    }

    /// <summary>
    /// Runs on every client, but only the host can start the countdown. For example, with
    /// playerCount 4, two ready humans and two robots give 2 + 2 == 4, so it starts.
    /// </summary>
    public void refreshPlayerList()
    {
        ui.getUI<RoomCharUI>().onRefreshPlayerList();
        steam.lobby.setRoomMembers(lobbyPlayerList.Count + robotCount);
        var allReady = true;
        for (int i = 0; i < lobbyPlayerList.Count; i++)
        {
            if (!lobbyPlayerList[i].isReady)
            {
                allReady = false;
                break;
            }
        }
        // Robots fill slots and are always ready. An empty list passes the ready loop but fails
        // the Count > 1 check.
        if(isServer && allReady && lobbyPlayerList.Count + robotCount == playerCount && lobbyPlayerList.Count > 1)
        {
            MyApp.instance.lobbyModule.startCountDown();
        }
    }

    public void setReady(bool b)
    {
        if (myClientPlayer == null)
        {
            return;
        }
        myClientPlayer.setReady(b);
    }


    void onLobbyServerPlayersReady()
    {
    }

    /// <summary>
    /// The host stops hosting. A client stops and, if it was in a room, starts a throwaway host
    /// 0.2s later under the reset flag, which onStartHost then shuts down. Both paths leave the
    /// Steam lobby, drop robots, cancel the countdown, restore normal mode, reset ready state and
    /// clear chat.
    /// </summary>
    public void closeRoom()
    {
        NetworkServer.SetAllClientsNotReady();
        if (isServer)
        {
            net.StopHost();
        }
        else
        {
            net.StopClient();
            NetworkClient.ShutdownAll();
            if (isInRoom)
            {
                invoke(() =>
                {
                    isResetingNet = true;
                    net.StartHost();
                }, 0.2f);
            }
        }
        isInRoom = false;
        steam.lobby.leaveLobby();
        robotCount = 0;
        ui.getUI<RoomListUI>().enableJoinButton();
        var countDownUI = ui.getUI<StartCountDownUI>();
        countDownUI.hide();
        _isStartCountDown = false;
        MyApp.instance.gameMode = GameMode.normal;

        if (myClientPlayer != null)
        {
            myClientPlayer.setReady(false);
        }
        ui.getUI<HeroPickUI>().setReady(false);
        ui.getUI<RoomCharUI>().clearChatText();
        ui.getUI<InGameChatUI>().clearChatText();
        chatString = new StringBuilder();
    }

    /// <summary>
    /// While still in a normal room it returns to the lobby page, and the host clears the started
    /// flag. Otherwise lastPage picks the page: MainMenu and GuideForRoomChar go to the main menu,
    /// GuideForRoomList to itself, and everything else to CreateRoom. The expel reason resets to
    /// disconnect afterwards.
    /// </summary>
    public void backToLobby()
    {
        if(isInRoom && MyApp.instance.gameMode == GameMode.normal)
        {
			ui.switchPage(UIPageName.Lobby);
            if(isServer)
            {
                steam.lobby.setRoomStarted(false);
            }
        }
        else
        {
            if (lastPage == (int)UIPageName.MainMenu)
            {
                ui.switchPage(UIPageName.MainMenu);
            }
            else if (lastPage == (int)UIPageName.GuideForRoomList)
            {
                ui.switchPage(UIPageName.GuideForRoomList);
            }
            else if (lastPage == (int)UIPageName.Lobby || lastPage == (int)UIPageName.CreateRoom)
            {
                ui.switchPage(UIPageName.CreateRoom);
            }
            else if (lastPage == (int)UIPageName.GuideForRoomChar)
            {
                ui.switchPage(UIPageName.MainMenu);
            }
            else
            {
                ui.switchPage(UIPageName.CreateRoom);
            }
        }
        expel = ExpelType.disconnect;
        isInFinalPage = false;
    }

    public void setPreferHero(int index)
    {
        myApp.playerAccount.setPreferHeroIndex(index);
    }

    /// <summary>
    /// Refuses when humans plus robots already fill playerCount; for example, 3 humans and 1 robot
    /// in a 4-player room returns false.
    /// </summary>
    public bool addRobot()
    {
        if(lobbyPlayerList.Count + robotCount >= playerCount)
        {
            return false;
        }
        robotCount++;
        syncRoomState();
        steam.lobby.setRoomMembers(lobbyPlayerList.Count + robotCount);
        return true;
    }

    public void reduceRobot()
    {
        if(robotCount > 0)
        {
            robotCount--;
            syncRoomState();
            steam.lobby.setRoomMembers(lobbyPlayerList.Count + robotCount);
        }
    }


    /// <summary>
    /// Needs myClientPlayer to be set; the counts are narrowed to bytes for the call.
    /// </summary>
    public void syncRoomState()
    {
        myClientPlayer.changeRoomState(roomName, (byte)playerCount, (byte)roundCount, (byte)robotCount, isPrivateGame);
    }

    /// <summary>
    /// Starts a host under the reset flag, so onStartHost stops it again instead of creating a
    /// lobby.
    /// </summary>
    void resetNet()
    {
        isResetingNet = true;
        net.StartHost();
    }
}
/// <summary>
/// One row of the room list, filled from a Steam lobby in onGetLobbyList or from a match in
/// onListMatch.
/// </summary>
public class RoomInfo
{
    public MatchDesc match;
    public SteamLobbyInfo lobbyInfo;
    public string ip;
    public int port;
    public ushort index;
    public string hostPlayer;
    public string name;
    public int playerCount;
    public int playerCountMax;
    public int initPlayerCountMax;
    public int roundCount;
    public bool isQuickMatch;
    public bool isMine;
    public int progress;
    /// <summary>
    /// A room counts as started once its progress is above zero.
    /// </summary>
    public bool isStarted
    {
        get
        {
            return progress > 0;
        }
    }
}
