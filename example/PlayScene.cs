using UnityEngine;

/// <summary>
/// Lays out "PlayScene", the battle scene, in a booted app: the MyGame object with its modules, the boss,
/// and the players in two camps, player 0 being this peer's own.
/// </summary>
public class PlayScene {
	public MyGame game;
	public ViewModule view;
	public AssetsPoint boss;
	public Player[] players;

	public static PlayScene build(int playerCount) {
		var go = new GameObject("MyGame");
		var s = new PlayScene { game = go.AddComponent<MyGame>(), view = go.AddComponent<ViewModule>(), players = new Player[playerCount] };
		s.boss = new GameObject("boss").AddComponent<AssetsPoint>();
		s.boss.hpMax = s.boss.hp = 1000;
		s.boss.camp = 2;
		s.boss.pos = new Vector2(0, 50);
		s.game.ruleModule.boss = s.boss;
		s.game.playerInfos = new PlayerInfo[playerCount];
		for (int i = 0; i < playerCount; i++) {
			var p = s.players[i] = new GameObject("player" + i).AddComponent<Player>();
			p.camp = i % 2;
			p.isSelf = i == 0;
			p.pos = new Vector2(3 * i, 0);
			s.game.playerInfos[i] = new PlayerInfo { ent = p, connectionId = i };
		}
		return s;
	}
}
