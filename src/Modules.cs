/*
 * Holds the app's small services. ModuleBase gives MonoBehaviour modules shortcuts to MyApp's
 * shared objects and its own Invoker, and SaveModule wraps PlayerPrefs. PlayerAccount loads the
 * saved name, level and preferred hero and writes changes back through SaveModule. DebugModule
 * keeps log lines for drawing on screen, and SoundModule plays one-shot clips on its AudioSource.
 */
using System;
using System.Collections.Generic;
using EZLobby;
using UnityEngine;
using UnityEngine.Networking;

public class ModuleBase : MonoBehaviour {
	Invoker invoker = new Invoker();
	protected MyApp myApp { get { return MyApp.instance; } }
	protected UI ui { get { return myApp.ui; } }
	protected NetManager net { get { return myApp.net; } }
	protected EZSteam steam { get { return myApp.steam; } }
	protected SoundModule soundMod { get { return myApp.soundMod; } }
	protected MyGame myGame { get { return myApp.myGame; } }
	/// <summary>
	/// This reads the global server state rather than anything on this object, so on a host it is
	/// true for every module.
	/// </summary>
	protected bool isServer { get { return NetworkServer.active; } }

	void Start() {
		start();
	}

	void Update() {
		update();
	}

	protected virtual void start() {
	}

	/// <summary>
	/// The invoker runs from this base update, so a subclass that overrides update must call
	/// base.update() or its invoke calls never fire.
	/// </summary>
	protected virtual void update() {
		invoker.update();
	}

	protected void invoke(Action action, float delay) {
		invoker.add(action, delay);
	}

	protected string getStr(string key) {
		return myApp.getStr(key);
	}
}

public class SaveModule {
	public bool read(string key, bool defaultValue) {
		// Bools are stored as ints, so any nonzero stored value reads back as true.
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public int read(string key, int defaultValue) {
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public string read(string key, string defaultValue) {
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public void write(string key, bool value) {
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public void write(string key, int value) {
		PlayerPrefs.SetInt(key, value);
	}

	public void write(string key, string value) {
		PlayerPrefs.SetString(key, value);
	}
}

public class PlayerAccount {
	SaveModule save;
	public int playerLevel;
	public int preferHeroIndex;
	string _userName;

	public PlayerAccount(SaveModule save) {
		this.save = save;
		// Values never saved fall back to an empty name, level 1 and hero 0.
		_userName = save.read("userName", string.Empty);
		playerLevel = save.read("playerLevel", 1);
		preferHeroIndex = save.read("preferHeroIndex", 0);
	}

	public string userName {
		get { return _userName; }
		set {
			_userName = value;
			// Each set of the name writes it through to PlayerPrefs immediately.
			save.write("userName", value);
		}
	}

	public void setPreferHeroIndex(int index) {
		preferHeroIndex = index;
		save.write("preferHeroIndex", index);
	}
}

public class DebugModule {
	public class Info {
		public bool skipCountdown;
		public bool showAllRoom;
		public bool showTestRoom;
	}
	public static Info info = new Info();
	public List<string> lines = new List<string>();

	public void HandleLog(string condition, string stackTrace, LogType type) {
		lines.Add(type + ": " + condition);
	}

	/// <summary>
	/// Draws the last 20 lines of the log.
	/// </summary>
	public void drawGUI() {
		int first = Math.Max(0, lines.Count - 20);
		for (int i = first; i < lines.Count; i++) {
			GUI.Label(new Rect(10, 10 + (i - first) * 20, 1000, 20), lines[i]);
		}
	}
}

public class SoundRequest {
	public string name;
	public Vector3 pos;
	public float volume = 1;
	public float pitch = 1;
	// A floating pitch varies by up to 10% each play.
	public bool floatPitch = true;

	public SoundRequest() {
	}

	public SoundRequest(string name) {
		this.name = name;
	}
}

[RequireComponent(typeof(AudioSource))]
public class SoundModule : MonoBehaviour {
	public void play(SoundRequest request) {
		AudioSource source = GetComponent<AudioSource>();
		// With pitch 1, a floating request plays at some pitch from 0.9 to 1.1.
		source.pitch = request.floatPitch ? request.pitch * UnityEngine.Random.Range(0.9f, 1.1f) : request.pitch;
		// The clip is loaded from Resources by name on every play.
		source.PlayOneShot(Resources.Load<AudioClip>(request.name), request.volume);
	}
}
