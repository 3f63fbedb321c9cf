/*
 * Implements the UI panels as MyPanel subclasses. Each panel wires its buttons in start through
 * getEvent and reaches LobbyModule, TutorModule or PlayerAccount through myApp. WarningUI holds
 * one pending callback per warning, ChatPanel and its two subclasses append chat lines, and
 * FinalResultUI ranks the players by boss score.
 */
using System;
using System.Linq;
using UnityEngine;

public class WarningUI : MyPanel {
	public UILabel text;
	public GameObject confirmBtn;
	public GameObject cancelBtn;
	Action<bool> callback;

	protected override void start() {
		base.start();
		getEvent(confirmBtn).onClick = obj => answer(true);
		getEvent(cancelBtn).onClick = obj => answer(false);
	}

	/// <summary>
	/// type is a WarningType: confirm only, or confirm and cancel. The callback gets the answer.
	/// </summary>
	public void set(string text, int type, Action<bool> callback = null) {
		this.text.text = text;
		// The cancel button is shown only for confirmCancel; every other type hides it.
		cancelBtn.SetActive(type == (int)WarningType.confirmCancel);
		// A new set replaces any callback still pending from an earlier warning, and that earlier
		// callback then never gets an answer.
		this.callback = callback;
	}

	void answer(bool result) {
		// The callback is cleared before hiding and calling it, so a callback that calls set again
		// keeps the new warning's callback, and a repeated click finds none.
		Action<bool> act = callback;
		callback = null;
		hide();
		if (act != null) {
			act(result);
		}
	}
}

public class MenuUI : MyPanel {
	public UILabel userNameLabel;
	public UIInput userNameInput;
	public GameObject userNameBtn;
	public GameObject returnBtn;
	public Action onReturnClick;

	protected override void start() {
		base.start();
		getEvent(userNameBtn).onClick = onUserNameClick;
		getEvent(returnBtn).onClick = obj => {
			if (onReturnClick != null) {
				onReturnClick();
			}
		};
	}

	public void setupUsername() {
		userNameLabel.text = myApp.playerAccount.userName;
		userNameInput.text = myApp.playerAccount.userName;
	}

	void onUserNameClick(GameObject obj) {
		// An empty name is ignored: nothing is saved and the tutorial is not told.
		if (!string.IsNullOrEmpty(userNameInput.text)) {
			myApp.playerAccount.userName = userNameInput.text;
			setupUsername();
			myApp.tutorModule.onSetUsernameDone();
		}
	}
}

public class CreateRoomUI : MyPanel {
	public GameObject createBtn;
	public GameObject cancelBtn;

	protected override void start() {
		base.start();
		getEvent(createBtn).onClick = onCreateClick;
		getEvent(cancelBtn).onClick = onCancelClick;
	}

	protected override void onShow() {
		base.onShow();
		myApp.lobbyModule.loadCreateRoomSetting();
	}

	void onCreateClick(GameObject obj) {
		LobbyModule lobby = myApp.lobbyModule;
		// The room name is taken from RoomListUI's input, not from this panel.
		lobby.roomName = ui.getUI<RoomListUI>().roomNameInput.text;
		lobby.saveCreateRoomSetting(lobby.roomName);
		lobby.createMatch();
		hide();
	}

	void onCancelClick(GameObject obj) {
		hide();
		ui.getUI<RoomListUI>().onCancelCreateRoomClick();
	}
}

/// <summary>
/// A panel with the room's chat: a newline goes only between lines.
/// </summary>
public class ChatPanel : MyPanel {
	public UILabel chatLabel;

	public void clearChatText() {
		chatLabel.text = string.Empty;
	}

	public void onChatTextChange(string str) {
		// An empty label given "hi" becomes "hi", and then "yo" makes it "hi\nyo".
		chatLabel.text += chatLabel.text.Length == 0 ? str : "\n" + str;
	}
}

public class RoomCharUI : ChatPanel {
	public UILabel playerListLabel;

	public void onRefreshPlayerList() {
		// Each user name goes on its own line, in the lobby list's order.
		playerListLabel.text = string.Join("\n", myApp.lobbyModule.lobbyPlayerList.Select(p => p.userName));
	}
}

public class InGameChatUI : ChatPanel {
}

public class StartCountDownUI : MyPanel {
	public UILabel countLabel;

	public void setCountDown(int count) {
		countLabel.text = count.ToString();
	}
}

public class FinalResultUI : MyPanel {
	public UILabel resultLabel;
	public GameObject backBtn;

	protected override void start() {
		base.start();
		getEvent(backBtn).onClick = obj => {
			hide();
			myApp.lobbyModule.backToLobby();
		};
	}

	public void reset() {
		resultLabel.text = string.Empty;
	}

	/// <summary>
	/// Lists the players from the highest boss score down; the lobby is on the final page from now on.
	/// </summary>
	public void play() {
		MyApp.instance.lobbyModule.isInFinalPage = true;
		// Entries with no ent are left out, and ties in bossScore keep their playerInfos order
		// because OrderByDescending is stable.
		var ranked = MyApp.instance.myGame.playerInfos.Where(p => p.ent != null).OrderByDescending(p => p.ent.bossScore);
		// Ranks count from 1: scores of 40 and 70 give "1. name 70" and then "2. name 40", using
		// each player's object name.
		resultLabel.text = string.Join("\n", ranked.Select((p, i) => (i + 1) + ". " + p.ent.name + " " + p.ent.bossScore));
	}
}

public class HeroPickUI : MyPanel {
	public UILabel readyLabel;

	public void setReady(bool b) {
		readyLabel.text = getStr(b ? "ui_heroPick_ready" : "ui_heroPick_notReady");
	}
}

public class ArrowField : MonoBehaviour {
}
