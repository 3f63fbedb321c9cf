using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The battle scene's game object: the players, the world's entities and the modules that run the battle.
/// </summary>
public class MyGame : MonoBehaviour {
	public PlayerInfo[] playerInfos;
	public World world = new World();
	public BattleModule battleModule = new BattleModule();
	public RuleModule ruleModule = new RuleModule();
	public PrepareModule prepareModule = new PrepareModule();
	public GameData data = new GameData();

	void Awake() {
		MyApp.instance.myGame = this;
	}
}

public class PlayerInfo {
	public Player ent;
	public int connectionId;
}

public class World {
	public List<Entity> allEntList = new List<Entity>();
}

public class RuleModule {
	public AssetsPoint boss;
}

public class PrepareModule {
	// A player who leaves drops out of the battle.
	public void onPlayerDisconnect(NetworkConnection conn) {
		foreach (PlayerInfo info in MyApp.instance.myGame.playerInfos) {
			if (info.ent && info.connectionId == conn.connectionId) {
				info.ent.dead();
			}
		}
	}
}
