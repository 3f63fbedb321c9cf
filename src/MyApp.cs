using System.Collections.Generic;
using EZLobby;
using LitJson;
using UnityEngine;

/// <summary>
/// The app: holds the modules that MyAppBehaviour's object carries and hands them to the rest of the game.
/// </summary>
public class MyApp {
	public static MyApp instance;
	public MyAppBehaviour behaviour;
	public LobbyModule lobbyModule;
	public TutorModule tutorModule;
	public DebugModule debugModule;
	public SaveModule saveModule;
	public SoundModule soundMod;
	public PlayerAccount playerAccount;
	public UI ui;
	public NetManager net;
	public EZSteam steam;
	public MyGame myGame;
	public GameMode gameMode;
	public string gameVersion = "1.0";
	Dictionary<string, string> strings;

	public static void setupInstance() {
		instance = new MyApp();
	}

	public void setBehaviour(MyAppBehaviour behaviour) {
		this.behaviour = behaviour;
	}

	public void awake() {
		GameObject go = behaviour.gameObject;
		net = behaviour.net;
		debugModule = new DebugModule();
		saveModule = new SaveModule();
		playerAccount = new PlayerAccount(saveModule);
		steam = go.AddComponent<EZSteam>();
		soundMod = go.AddComponent<SoundModule>();
		lobbyModule = go.AddComponent<LobbyModule>();
		tutorModule = go.AddComponent<TutorModule>();
	}

	public void start() {
	}

	public void update() {
	}

	public void drawGUI() {
		debugModule.drawGUI();
	}

	/// <summary>
	/// The text for a key from Resources/strings.json; a key without text answers itself.
	/// </summary>
	public string getStr(string key) {
		if (strings == null) {
			strings = JsonMapper.ToObject<Dictionary<string, string>>(Resources.Load<TextAsset>("strings").text);
		}
		string str;
		return strings.TryGetValue(key, out str) ? str : key;
	}
}
