/*
 * Drives the lobby end to end through the app singleton. Each test seeds saved values, builds a
 * scene, advances frames with Engine.RunFrames, then asserts on UI pages, network flags, the steam
 * lobby record and the chat log. The helpers build on each other in order: boot must run first
 * because it assigns s, host needs a booted app, and remote needs a hosted room. room registers a
 * directory entry that a later refresh or joinMatch finds. warning reads and closes the warning
 * dialog, so each check starts with no dialog open.
 */
using System.Linq;
using EZLobby;
using NATTraversal;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using Xunit;

/// <summary>
/// Deriving from GameTest gives each test a fresh PlayerPrefs folder before boot writes its saved
/// values.
/// </summary>
public class LobbyTests : GameTest {
	Scene s;
	/// <summary>
	/// These are properties rather than fields, so every access re-reads MyApp.instance and sees
	/// the app that is current at that moment, including after a second Scene.build.
	/// </summary>
	MyApp app { get { return MyApp.instance; } }
	LobbyModule lobby { get { return app.lobbyModule; } }
	SteamLobby steam { get { return app.steam.lobby; } }

	// A returning player named Ann, on the room list page.
	void boot(bool firstGame = false) {
		// Both values are written before Scene.build. With firstGame true the app opens on the
		// tutorial prompt, as firstGameAsksForTheTutorialUntilRefused checks.
		new SaveModule().write("isFirstGame", firstGame);
		new SaveModule().write("userName", "Ann");
		s = Scene.build();
		// Ten frames of 0.05 s let startup settle before a test acts.
		Engine.RunFrames(10, 0.05f);
	}

	void host(int players = 4) {
		lobby.roomName = "Fun";
		lobby.playerCount = players;
		// Two frames after createMatch let the match finish before callers add players or robots.
		lobby.createMatch();
		Engine.RunFrames(2, 0.05f);
	}

	ClientPlayer remote(string name, out NetworkConnection conn) {
		// One frame is needed before getClientPlayer can find a player for the new connection id.
		// The name is then set, and another frame lets it take effect. conn is returned so a test
		// can disconnect that client later.
		conn = s.net.ConnectRemoteClient();
		Engine.RunFrames(1, 0.05f);
		var cp = lobby.getClientPlayer(conn.connectionId);
		cp.CmdSetUserName(name);
		Engine.RunFrames(1, 0.05f);
		return cp;
	}

	SteamLobbyInfo room(string name, int players = 1, int progress = 0, string version = "1.0", ulong guid = 77, int response = 1) {
		// answerPunches(77) matches the default guid of 77, so NAT punching to these rooms
		// succeeds. Passing another guid, as the guid 5 case does, ends in the NAT warning.
		// response is handed to open and becomes the code a join gets back: 5 shows up as "Enter
		// Steam Lobby Error : 5".
		NATTraversalManager.answerPunches(77);
		return SteamLobbyDirectory.open(new SteamLobbyInfo { name = name, hostPlayer = "Bob", version = version, playerCount = players,
			playerCountMax = 4, roundCount = 3, progress = progress, guid = guid.ToString(), publicIP = "127.0.0.1" }, response);
	}

	string warning() {
		var w = s.ui.getUI<WarningUI>();
		// Returns the text only while the dialog is showing, otherwise null. It always hides the
		// dialog, so a later call reports only a warning raised after this one.
		var text = w.gameObject.activeSelf ? w.text.text : null;
		w.hide();
		return text;
	}

	[Fact]
	public void appStartSendsNatFailuresToTheLobbyAndOtherLogsToTheDebugModule() {
		boot();
		// The NAT punch failure is sent to the warning dialog without a cancel button. The other
		// warning is not: it lands in the debug module's lines with a "Warning: " prefix, and GUI
		// also draws it.
		Debug.LogWarning("punch: ID_NAT_TARGET_UNRESPONSIVE");
		Debug.LogWarning("low disk");
		Engine.RunFrames(1, 0.05f);
		Assert.False(s.ui.getUI<WarningUI>().cancelBtn.activeSelf);
		Assert.Equal(app.getStr("ui_warning_natPunchFaild"), warning());
		Assert.Equal(new[] { "Warning: low disk" }, app.debugModule.lines);
		Assert.Contains("Warning: low disk", GUI.drawn);
	}

	[Fact]
	public void firstGameAsksForTheTutorialUntilRefused() {
		boot(true);
		// screen() reports the page and, when a warning is open, adds " | warning: " and its text.
		Assert.Equal("page tutor_selectRole | warning: " + app.getStr("ui_warning_askTutor"), s.screen());
		s.click("WarningUI", "cancelBtn");
		// The second build skips the prompt and opens CreateRoom, so the refusal survives a
		// restart.
		s = Scene.build();
		Engine.RunFrames(10, 0.05f);
		Assert.Equal("page CreateRoom", s.screen());
		// checkPlayTutor2 raises a second offer. Confirming it selects the solo robot tutorial and
		// records tutor_selectRole as lastPage.
		app.tutorModule.checkPlayTutor2();
		Engine.RunFrames(1, 0.05f);
		s.click("WarningUI", "confirmBtn");
		Assert.Equal(GameMode.tutorSoloRobot, app.gameMode);
		Assert.Equal((int)UIPageName.tutor_selectRole, lobby.lastPage);
	}

	[Fact]
	public void acceptingTheTutorialStartsTutorSingleModeAndKeepsTheFlag() {
		boot(true);
		s.click("WarningUI", "confirmBtn");
		Assert.Equal(GameMode.tutor, app.gameMode);
		// The tutorial runs as a server that does not listen and loads PlayScene. Accepting leaves
		// isFirstGame true.
		Assert.True(NetworkServer.active && NetworkServer.dontListen);
		Assert.Equal("PlayScene", s.net.networkSceneName);
		Assert.True(new SaveModule().read("isFirstGame", false));
	}

	[Fact]
	public void enteringAUserNameSavesItAndAsksAgain() {
		boot(true);
		// The prompt is closed first, so the later warning() sees only the prompt raised again
		// after the name is saved.
		warning();
		s.ui.getUI<MenuUI>().userNameInput.text = "Cid";
		s.click("MenuUI", "userNameBtn");
		Assert.Equal("Cid", new PlayerAccount(new SaveModule()).userName);
		Assert.Equal(app.getStr("ui_warning_askTutor"), warning());
	}

	[Fact]
	public void createRoomHostsAndPublishesTheSteamLobby() {
		boot();
		s.click("RoomListUI", "createRoomBtn");
		Engine.RunFrames(1, 0.05f);
		// Opening CreateRoom resets the form to an empty name, 4 players and 3 rounds.
		Assert.Equal(("", 4, 3), (lobby.roomName, lobby.playerCount, lobby.roundCount));
		lobby.robotCount = 1;
		s.click("CreateRoomUI", "createBtn");
		Engine.RunFrames(2, 0.05f);
		var info = steam.current;
		// One robot plus the host gives playerCount 2. The empty room name is filled as the saved
		// user name followed by "'s room".
		Assert.Equal(("Ann", "Ann's room", 4, 3, "1.0", "127.0.0.1", 2), (info.hostPlayer, info.name, info.playerCountMax, info.roundCount, info.version, info.publicIP, info.playerCount));
		Assert.Equal(s.net.natHelper.guid.ToString(), info.guid);
		Assert.Equal("page Lobby", s.screen());
		// The matchmaker name packs host, room name and round count with commas, then a colon and
		// the NAT guid.
		s.net.matchMaker.ListMatches(0, 10, "", r => Assert.Equal("Ann,Ann's room,3:" + info.guid, r.matches.Single().name));
		lobby.loadCreateRoomSetting();
		Assert.Equal("Ann's room", lobby.roomName);
	}

	[Fact]
	public void roomListDropsFiltersAndSortsRooms() {
		boot();
		// Of the seven entries, the old version, the "admin test" name and the zero-player room
		// are left off. The remaining four come back in the asserted order.
		room("Zed", 2);
		room("Abe", progress: 2);
		room("Last", progress: 4);
		room("Old", version: "0.9");
		room("admin test");
		room("Empty", 0);
		room("");
		s.click("RoomListUI", "refreshBtn");
		Engine.RunFrames(1, 0.05f);
		var slots = s.ui.GetComponentsInChildren<RoomInfoSlot>();
		Assert.Equal(new[] { "", "Zed", "Abe", "Last" }, slots.Select(x => x.roomNameField.text));
		Assert.Equal(("Bob", "2/4", "3", "Waiting"), (slots[1].hostPlayerField.text, slots[1].playerCountField.text, slots[1].roundCountField.text, slots[1].progressField.text));
		// Progress 0 reads Waiting, progress 2 reads "Round 2" and progress 4 reads "Final round".
		Assert.Equal(new[] { "Round 2", "Final round" }, slots.Skip(2).Select(x => x.progressField.text));
		// Lock icons are set one frame later, and only on the two rooms already in progress. 112
		// is the asserted x offset of the icon.
		Engine.RunFrames(1, 0.05f);
		Assert.Equal(new[] { false, false, true, true }, slots.Select(x => x.lockImg.gameObject.activeSelf));
		Assert.Equal(112, slots[2].lockImg.transform.localPosition.x);
		// With showAllRoom on, all seven entries are listed, filtered ones included.
		DebugModule.info.showAllRoom = true;
		lobby.listMatch();
		Engine.RunFrames(1, 0.05f);
		Assert.Equal(7, lobby.roomInfoList.Count);
		var grid = s.ui.getUI<RoomListUI>().roomInfoContainer.transform;
		// The loop ends with showAllRoom on, so the grid holds seven rows placed 40 units apart,
		// from 0 down to -240.
		foreach (var all in new[] { false, true }) {
			DebugModule.info.showAllRoom = all;
			lobby.listMatch();
			Engine.RunFrames(1, 0.05f);
		}
		Assert.Equal(new[] { 0f, -40, -80, -120, -160, -200, -240 }, Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).localPosition.y));
		// While isRoomListRefreshing is set, the refresh button is disabled.
		lobby.isRoomListRefreshing = true;
		Engine.RunFrames(1, 0.05f);
		Assert.False(s.ui.getUI<RoomListUI>().refreshBtn.GetComponent<UIButton>().isEnabled);
	}

	[Fact]
	public void unetMatchNamesAreParsedAndMalformedOnesListedRaw() {
		boot();
		// A name in the host,room,rounds:guid form is split into fields, and maxSize becomes
		// playerCountMax. "junk" has no commas, so its whole text is used as the room name and it
		// has no host.
		var list = new ListMatchResponse { matches = new[] { "Ann,Fun,3:x", "junk" }.Select(n => new MatchDesc { name = n, maxSize = 4, currentSize = 1 }).ToList() };
		s.net.OnMatchList(list);
		var rooms = lobby.roomInfoList;
		Assert.Equal(("Ann", "Fun", 3, 4), (rooms[0].hostPlayer, rooms[0].name, rooms[0].roundCount, rooms[0].playerCountMax));
		Assert.Equal(("junk", null), (rooms[1].name, rooms[1].hostPlayer));
	}

	[Fact]
	public void joiningASelectedRoomEntersItAsAClient() {
		boot();
		room("Fun");
		s.click("RoomListUI", "refreshBtn");
		Engine.RunFrames(1, 0.05f);
		var join = s.ui.getUI<RoomListUI>().joinBtn.GetComponent<UIButton>();
		// Join stays disabled until a slot is clicked. Joining copies the room's name, cap and
		// rounds before the connection finishes two frames later.
		Assert.False(join.isEnabled);
		UICamera.Click(s.ui.GetComponentsInChildren<RoomInfoSlot>()[0].gameObject);
		Engine.RunFrames(1, 0.05f);
		s.click("RoomListUI", "joinBtn");
		Assert.Equal(("Fun", 4, 3), (lobby.roomName, lobby.playerCount, lobby.roundCount));
		Engine.RunFrames(2, 0.05f);
		Assert.Equal("page Lobby", s.screen());
		Assert.True(lobby.isInRoom && NetworkClient.active && !NetworkServer.active);
		Assert.True(lobby.myClientPlayer.isLocalPlayer);
	}

	[Fact]
	public void eachRefusedEntryWarnsLeavesAndTurnsJoinBackOn() {
		boot();
		var closed = room("Closed");
		// Closing this entry before the join produces the room-closed case.
		SteamLobbyDirectory.hostLeave(closed);
		// Each pair is one reason a join is refused, paired with the text it must show. After
		// every refusal steam.current must be null. An id with no directory entry, 999, also reads
		// as closed.
		var cases = new[] {
			(closed, "ui_warning_roomClosed"),
			(room("Started", progress: 1), "ui_warning_gameAlreadyStart"),
			(room("Full", 4), "ui_roomList_error_full_up"),
			(room("Odd", response: 5), "Enter Steam Lobby Error : 5"),
			(new SteamLobbyInfo { id = 999 }, "ui_warning_roomClosed"),
			(room("Far", guid: 5), "ui_warning_natPunchFaild"),
		};
		// The "Started" entry is flagged isStarted as well as given progress 1.
		cases[1].Item1.isStarted = true;
		foreach (var (info, key) in cases) {
			lobby.joinMatch(new RoomInfo { lobbyInfo = info });
			Engine.RunFrames(2, 0.05f);
			Assert.Equal(app.getStr(key), warning());
			Assert.Null(steam.current);
		}
		Assert.False(lobby.isInRoom);
		// An invite still gets the player into a room within three frames after all the refusals,
		// so no refusal leaves the lobby stuck.
		SteamLobbyDirectory.invite(room("Invited"));
		Engine.RunFrames(3, 0.05f);
		Assert.True(lobby.isInRoom);
	}

	[Fact]
	public void chatAndJoinLeaveMessagesReachBothChatPanels() {
		boot();
		host();
		lobby.say("hi");
		lobby.systemSay("go");
		remote("Bob", out var conn);
		s.net.DisconnectRemoteClient(conn);
		// Chat lines read "name : text", system lines are bare, and joins and leaves add system
		// lines. Both chat panels mirror the lobby string.
		var expected = "Ann : hi\ngo\nBob joined the room.\nBob left the room.";
		Assert.Equal(expected, lobby.chatString.ToString());
		Assert.Equal(expected, s.ui.getUI<RoomCharUI>().chatLabel.text);
		Assert.Equal(expected, s.ui.getUI<InGameChatUI>().chatLabel.text);
		// Every line plays the bubble sound. Join and leave each play their own sound just before
		// it.
		Assert.Equal(new[] { "system_dialogueBubble_use", "system_dialogueBubble_use", "system_custom_playerEnter", "system_dialogueBubble_use", "system_custom_playerLeave", "system_dialogueBubble_use" }, s.sounds);
	}

	[Fact]
	public void twoReadyHumansCountDownIntoThePlayScene() {
		boot();
		host(2);
		var bob = remote("Bob", out var conn);
		lobby.setReady(true);
		bob.setReady(true);
		var label = s.ui.getUI<StartCountDownUI>().countLabel;
		var seen = "";
		for (int i = 0; i < 60; i++) {
			Engine.RunFrames(1, 0.1f);
			// Each label text is appended once per change, so the countdown over 60 frames of 0.1
			// s collects "3210" while the clock sound plays four times.
			if (!seen.EndsWith(label.text)) seen += label.text;
		}
		Assert.Equal("3210", seen);
		Assert.True(steam.current.isStarted);
		Assert.False(s.ui.getUI<StartCountDownUI>().gameObject.activeSelf);
		Assert.Equal("PlayScene", s.net.networkSceneName);
		Assert.Equal(4, s.sounds.Count(x => x == "system_custom_clock"));
	}

	[Fact]
	public void countdownNeedsEveryHumanReadyAndCanBeSkipped() {
		boot();
		host(3);
		// Two ready humans in a three-slot room do not start a countdown. After one leaves, a new
		// unready human and a robot fill the room, and the game still does not start.
		remote("Bob", out var conn).setReady(true);
		lobby.setReady(true);
		Engine.RunFrames(50, 0.1f);
		Assert.Null(s.net.networkSceneName);
		s.net.DisconnectRemoteClient(conn);
		remote("Cat", out conn);
		Assert.True(lobby.addRobot());
		Engine.RunFrames(50, 0.1f);
		Assert.Null(s.net.networkSceneName);
		// With skipCountdown, PlayScene loads in the same frame the last human readies, and the
		// steam lobby is not marked started on this path.
		DebugModule.info.skipCountdown = true;
		lobby.getClientPlayer(conn.connectionId).setReady(true);
		Engine.RunFrames(1, 0.1f);
		Assert.Equal("PlayScene", s.net.networkSceneName);
		Assert.False(steam.current.isStarted);
	}

	[Fact]
	public void robotsRoomStateKickRoundAndHero() {
		boot();
		host(3);
		// With the host in a three-slot room, two robots fit and a third is refused. steam.current
		// counts humans and robots together.
		Assert.True(lobby.addRobot());
		Assert.True(lobby.addRobot());
		Assert.False(lobby.addRobot());
		Assert.Equal(3, steam.current.playerCount);
		// Three calls on two robots leave 0, so reduceRobot stops at zero.
		for (int i = 0; i < 3; i++) lobby.reduceRobot();
		Assert.Equal((0, 1), (lobby.robotCount, steam.current.playerCount));
		lobby.roomName = "Renamed";
		lobby.robotCount = 9;
		// changeRoomState overwrites the name and robot count just set locally: round count
		// becomes 5, robot count 1 and private true.
		lobby.myClientPlayer.changeRoomState("Fun", 3, 5, 1, true);
		Assert.Equal(("Fun", 5, 1, true), (lobby.roomName, lobby.roundCount, lobby.robotCount, lobby.isPrivateGame));
		var bob = remote("Bob", out var conn);
		// Kicking removes the player and writes the same leave line as a disconnect.
		lobby.kickPlayer(bob);
		Assert.DoesNotContain(bob, lobby.lobbyPlayerList);
		Assert.EndsWith("Bob left the room.", lobby.chatString.ToString());
		// changeRoom's argument becomes the steam lobby's progress, and setPreferHero is saved to
		// the account.
		lobby.changeRoom(2);
		Assert.Equal(2, steam.current.progress);
		lobby.setPreferHero(3);
		Assert.Equal(3, new PlayerAccount(new SaveModule()).preferHeroIndex);
	}

	[Fact]
	public void endGameInTutorClosesTheRoomAndOffersTheRobotGame() {
		boot();
		// Ending the tutorial stops the server, returns to normal mode and offers a game against
		// robots on the main menu.
		lobby.startSingleMode(GameMode.tutor);
		lobby.endGame();
		Assert.Equal("page MainMenu | warning: " + app.getStr("ui_warning_askPlayWithComp"), s.screen());
		Assert.False(NetworkServer.active);
		Assert.Equal(GameMode.normal, app.gameMode);
	}

	[Fact]
	public void endGameInSingleModeSavesTheFirstGameAndRanksThePlayers() {
		boot(true);
		warning();
		lobby.startSingleMode(GameMode.single);
		var play = PlayScene.build(2);
		// 30 boss score puts the second player first in the result list.
		play.players[1].addBossScore(30);
		s.ui.showInGameUI(true);
		lobby.endGame();
		// A single-mode game clears isFirstGame. The normal game in the next test keeps it.
		Assert.False(new SaveModule().read("isFirstGame", true));
		Assert.Equal("1. player1 30\n2. player0 0", s.ui.getUI<FinalResultUI>().resultLabel.text);
		Assert.False(s.ui.getUI<InGameChatUI>().gameObject.activeSelf);
		// lastPage decides where Back goes: MainMenu here, Lobby in the next test.
		lobby.lastPage = (int)UIPageName.MainMenu;
		Engine.RunFrames(1, 0.05f);
		s.click("FinalResultUI", "backBtn");
		Assert.Equal("page MainMenu", s.screen());
	}

	[Fact]
	public void inANormalGameALeavingPlayerDropsOutAndEndGameKeepsTheFlag() {
		boot(true);
		warning();
		host();
		remote("Bob", out var conn);
		var play = PlayScene.build(2);
		Engine.RunFrames(1, 0.05f);
		// A client that disconnects during play has its player marked dead.
		s.net.DisconnectRemoteClient(conn);
		Assert.True(play.players[1].isDead);
		steam.setRoomStarted(true);
		lobby.endGame();
		Assert.True(new SaveModule().read("isFirstGame", false));
		Assert.True(s.ui.getUI<FinalResultUI>().gameObject.activeSelf);
		Engine.RunFrames(1, 0.05f);
		s.click("FinalResultUI", "backBtn");
		// Back from the result returns to the lobby and clears the result page, the started flag
		// and isInFinalPage.
		Assert.Equal("page Lobby", s.screen());
		Assert.False(s.ui.getUI<FinalResultUI>().gameObject.activeSelf || steam.current.isStarted || lobby.isInFinalPage);
	}

	[Fact]
	public void aClientLeavingRestartsAndStopsALocalHost() {
		boot();
		lobby.joinMatch(new RoomInfo { lobbyInfo = room("Fun") });
		Engine.RunFrames(2, 0.05f);
		// The reset after closeRoom spans several frames: the server is still up after 5 frames,
		// down after 10, and isResetingNet clears by 15.
		lobby.closeRoom();
		Engine.RunFrames(5, 0.05f);
		Assert.True(lobby.isResetingNet && NetworkServer.active);
		Engine.RunFrames(5, 0.05f);
		Assert.False(NetworkServer.active);
		Engine.RunFrames(5, 0.05f);
		Assert.False(lobby.isResetingNet);
	}

	[Fact]
	public void disconnectsWarnByExpelAndReturnByLastPage() {
		boot();
		// Expel kind picks the warning and lastPage picks the return page. GuideForRoomChar and
		// MainMenu both lead to MainMenu, while Lobby leads to CreateRoom. Afterwards expel reads
		// disconnect again.
		var cases = new[] {
			(ExpelType.disconnect, UIPageName.MainMenu, "page MainMenu | warning: " + app.getStr("ui_roomList_room_closed")),
			(ExpelType.kickOut, UIPageName.GuideForRoomChar, "page MainMenu | warning: " + app.getStr("ui_roomList_been_kick_out")),
			(ExpelType.alreadyStarted, UIPageName.Lobby, "page CreateRoom | warning: " + app.getStr("ui_warning_gameAlreadyStart")),
		};
		foreach (var (expel, last, screen) in cases) {
			lobby.joinMatch(new RoomInfo { lobbyInfo = room("Fun") });
			Engine.RunFrames(2, 0.05f);
			lobby.lastPage = (int)last;
			if (expel == ExpelType.disconnect) s.net.DropLocalClient();
			else lobby.myClientPlayer.kick(expel); // the host's call on this player
			Assert.Equal(screen, s.screen());
			Assert.Equal(ExpelType.disconnect, lobby.expel);
			warning();
			// Twenty frames let the network reset finish before the next join.
			Engine.RunFrames(20, 0.05f);
		}
		var fun = room("Fun");
		lobby.joinMatch(new RoomInfo { lobbyInfo = fun });
		Engine.RunFrames(2, 0.05f);
		// A room that closes while the result page is showing adds a chat line instead of a
		// warning.
		PlayScene.build(1);
		lobby.endGame();
		SteamLobbyDirectory.hostLeave(fun);
		Engine.RunFrames(1, 0.05f);
		Assert.Null(warning());
		Assert.EndsWith(app.getStr("ui_lobby_inFinalPage_roomClose"), lobby.chatString.ToString());
		Engine.RunFrames(20, 0.05f);
		host();
		var chat = lobby.chatString.ToString();
		// A connection made here is not added as a lobby player, raises no warning and writes no
		// chat line.
		s.net.ConnectRemoteClient();
		Engine.RunFrames(1, 0.05f);
		Assert.Equal(new[] { lobby.myClientPlayer }, lobby.lobbyPlayerList);
		Assert.Null(warning());
		Assert.Equal(chat, lobby.chatString.ToString());
	}

	[Fact]
	public void serverAndClientErrorsAreShownByName() {
		boot();
		host();
		// Error codes are shown by their NetworkError names: 6 as Timeout from the server and 11
		// as DNSFailure from the client.
		s.net.ConnectRemoteClient(6);
		Assert.Equal("Server Error:Timeout", warning());
		lobby.closeRoom();
		NetworkManager.clientConnectError = 11;
		lobby.joinMatch(new RoomInfo { lobbyInfo = room("Fun") });
		Engine.RunFrames(2, 0.05f);
		Assert.Equal("Client Error:DNSFailure", warning());
	}
}
