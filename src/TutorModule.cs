/*
 * Routes the player into the tutorial or the normal lobby at startup, based on a first-game flag
 * loaded from the save module (default true). After a 0.4 second delay it switches to the tutor
 * role page or the room creation page, sets up the username, and offers the tutorial. Declining an
 * offer clears the flag and saves it.
 */
using UnityEngine;
using UnityEngine.UI;
using CardsModel;

public class TutorModule : ModuleBase {
	public bool isFirstGame;
	
	public static int teachTipLimitLevel = 6;
	public static float teachTipLimitSP = 20;
	
	protected override void start() {
		base.start();
		
		isFirstGame = myApp.saveModule.read("isFirstGame", true);
		
		invoke(inUI, 0.4f);
	}
	
	/// <summary>
	/// The comparison is strict: with the limit at 6, level 5 is under it and level 6 is not.
	/// </summary>
	public bool underTipLimitLevel() {
		return myApp.playerAccount.playerLevel < teachTipLimitLevel;
	}
	
	public void _save() {
		myApp.saveModule.write("isFirstGame", isFirstGame);
	}
	
	void inUI() {
		if (isFirstGame) {
			ui.switchPage(GamePage.tutor_selectRole);
		}
		else {
			ui.switchPage(GamePage.createRoom);
		}

		ui.getUI<MenuUI>().setupUsername();

		checkIsFirstGame();
	}

	public void onSetUsernameDone() {
		checkIsFirstGame();
	}

	/// <summary>
	/// Called both after the UI setup and after the username is set, so the offer can show twice
	/// while the flag stays true.
	/// </summary>
	void checkIsFirstGame() {
		if (isFirstGame) {
			var ui = this.ui.getUI<WarningUI>();
			
			ui.set(getStr("ui_warning_askTutor"), (int)WarningType.confirmCancel, result => {
				if (result) {
					myApp.lobbyModule.startSingleMode(GameMode.tutor);
				}
				else {
					isFirstGame = false;
					_save();
				}
			});
			
			ui.show();
		}
	}
	
	public void checkPlayTutor2() {
		var ui = this.ui.getUI<WarningUI>();
		
		ui.set(getStr("ui_warning_askPlayWithComp"), (int)WarningType.confirmCancel, result => {
			if (result) {
				myApp.lobbyModule.lastPage = GamePage.tutor_selectRole;
				myApp.lobbyModule.startSingleMode(GameMode.tutorSoloRobot);
			}
			else {
				isFirstGame = false;
				_save();
			}
		});
		
		ui.show();
	}
}
