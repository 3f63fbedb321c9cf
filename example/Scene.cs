/*
 * Builds by hand the objects a running game needs. It first resets the engine, the lobby directory
 * and the debug flags. It then creates the App object with its NetManager and MyAppBehaviour, the
 * main camera with its effect and follow components, the map icon objects, and a UI root whose
 * panels are wired to their labels and buttons. Objects are made inactive, filled, then activated,
 * so their Awake sees the assigned references. screen() and click() then read and drive that UI as
 * a player would, and log gathers every message logged after build.
 */
using System.Collections.Generic;
using System.Linq;
using EZLobby;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The host's part: lays out what the game's scene holds (Unity would load it from the scene file).
/// </summary>
public class Scene {
	public MyAppBehaviour app;
	public NetManager net;
	public UI ui;
	public GameObject camera;
	public GameObject mapIconLayer;
	public List<string> log = new List<string>();
	public List<string> sounds { get { return app.GetComponent<AudioSource>().played; } }

	public static Scene build() {
		// Clearing this static state first lets build run again in the same process without
		// carrying over the previous run's engine, lobby or debug state.
		Engine.Reset();
		SteamLobbyDirectory.reset();
		DebugModule.info = new DebugModule.Info();
		var s = new Scene();
		// The handler captures this Scene, so every later log message of any type is added to log
		// as "Type: message".
		Application.logMessageReceived += (condition, stack, type) => s.log.Add(type + ": " + condition);

		// App stays inactive until net is assigned, so MyAppBehaviour already has its NetManager
		// when it wakes.
		var appObj = inactive("App", null);
		s.net = appObj.AddComponent<NetManager>();
		s.app = appObj.AddComponent<MyAppBehaviour>();
		s.app.net = s.net;
		appObj.SetActive(true);

		s.camera = inactive("Main Camera", null);
		s.camera.tag = "MainCamera";
		s.camera.AddComponent<Camera>();
		// The effects are added by type in one loop, and ColorCorrectionCurves is added but not
		// handed to CamController below.
		foreach (var t in new[] { typeof(CamController), typeof(ScreenOverlay), typeof(Grayscale), typeof(Antialiasing), typeof(ColorCorrectionCurves) }) {
			s.camera.AddComponent(t);
		}
		var cc = s.camera.GetComponent<CamController>();
		cc.stealthOverlay = s.camera.GetComponent<ScreenOverlay>();
		cc.grayscale = s.camera.GetComponent<Grayscale>();
		cc.antialiasing = s.camera.GetComponent<Antialiasing>();
		// The follow speeds the scene holds; the battle hands the camera its target.
		var follow = s.camera.AddComponent<CameraFollow>();
		follow.speed = 5;
		follow.minSpeed = 1;
		follow.movingSpeed = 3;
		s.camera.SetActive(true);
		new GameObject("MapIconCamera").AddComponent<MapIconCamera>();
		s.mapIconLayer = new GameObject("MapIconLayer");

		// The root stays inactive until every panel exists, and each panel is created inactive, so
		// MenuUI, activated just before the root, is the only panel that starts active.
		var root = inactive("UI Root", null);
		s.ui = root.AddComponent<UI>();
		var menu = panel<MenuUI>(root, "MenuUI");
		menu.userNameLabel = widget<UILabel>(menu, "userName");
		menu.userNameInput = widget<UIInput>(menu, "userNameInput");
		menu.userNameBtn = button(menu, "userNameBtn");
		menu.returnBtn = button(menu, "returnBtn");
		// These four pages need no fields of their own, so each gets a bare MyPanel named after
		// its enum value and listing only that page.
		foreach (var page in new[] { UIPageName.MainMenu, UIPageName.tutor_selectRole, UIPageName.GuideForRoomList, UIPageName.GuideForRoomChar }) {
			panel<MyPanel>(root, page.ToString(), page);
		}
		var list = panel<RoomListUI>(root, "RoomListUI", UIPageName.CreateRoom);
		// The slot is a child of the list kept inactive, and RoomListUI receives it as
		// roomInfoSlotPrefab.
		var slot = inactive("RoomInfoSlot", list.transform).AddComponent<RoomInfoSlot>();
		slot.hostPlayerField = widget<UILabel>(slot, "host");
		slot.roomNameField = widget<UILabel>(slot, "name");
		slot.playerCountField = widget<UILabel>(slot, "players");
		slot.roundCountField = widget<UILabel>(slot, "rounds");
		slot.progressField = widget<UILabel>(slot, "progress");
		slot.highlight = widget<UISprite>(slot, "highlight");
		slot.lockImg = widget<UISprite>(slot, "lock");
		list.roomInfoSlotPrefab = slot;
		list.roomInfoContainer = widget<UIGrid>(list, "roomInfoContainer");
		list.warningText = widget<UILabel>(list, "warningText");
		list.createRoomBtn = button(list, "createRoomBtn");
		list.refreshBtn = button(list, "refreshBtn");
		list.joinBtn = button(list, "joinBtn");
		list.roomNameInput = widget<UIInput>(list, "roomNameInput");
		list.scrollBar = widget<UIScrollBar>(list, "scrollBar");
		var roomChar = panel<RoomCharUI>(root, "RoomCharUI", UIPageName.Lobby);
		roomChar.chatLabel = widget<UILabel>(roomChar, "chat");
		roomChar.playerListLabel = widget<UILabel>(roomChar, "players");
		var heroPick = panel<HeroPickUI>(root, "HeroPickUI", UIPageName.Lobby);
		heroPick.readyLabel = widget<UILabel>(heroPick, "ready");
		var chat = panel<InGameChatUI>(root, "InGameChatUI");
		chat.inGame = true;
		chat.chatLabel = widget<UILabel>(chat, "chat");
		var create = panel<CreateRoomUI>(root, "CreateRoomUI");
		create.createBtn = button(create, "createBtn");
		create.cancelBtn = button(create, "cancelBtn");
		var warning = panel<WarningUI>(root, "WarningUI");
		warning.text = widget<UILabel>(warning, "text");
		warning.confirmBtn = button(warning, "confirmBtn");
		warning.cancelBtn = button(warning, "cancelBtn");
		var countDown = panel<StartCountDownUI>(root, "StartCountDownUI");
		countDown.countLabel = widget<UILabel>(countDown, "count");
		var result = panel<FinalResultUI>(root, "FinalResultUI");
		result.resultLabel = widget<UILabel>(result, "result");
		result.backBtn = button(result, "backBtn");
		menu.gameObject.SetActive(true);
		root.SetActive(true);
		return s;
	}

	// The page shown and the open warning's text, as a player would read the screen.
	public string screen() {
		var warning = ui.getUI<WarningUI>();
		// The cast turns the int page into its UIPageName, so 11 prints as MainMenu and a value
		// with no member prints as the number. The warning text is added only while the WarningUI
		// object itself is active.
		return "page " + (UIPageName)ui.page + (warning.gameObject.activeSelf ? " | warning: " + warning.text.text : "");
	}

	// The player's click on a named button under the UI root.
	public void click(string panelName, string buttonName) {
		// Passing true also finds buttons under inactive panels. The match is on the immediate
		// parent, which is the panel because button() parents each button straight to it. First
		// throws if no button matches both names.
		UICamera.Click(ui.GetComponentsInChildren<UIButton>(true).First(b => b.name == buttonName && b.transform.parent.name == panelName).gameObject);
	}

	/// <summary>
	/// A null parent leaves the object at the top level, and components added to it are not woken
	/// until it is activated.
	/// </summary>
	static GameObject inactive(string name, Transform parent) {
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.parent = parent;
		return go;
	}

	/// <summary>
	/// Each panel is an inactive child of the root whose pages hold the given page numbers as ints;
	/// with no page argument the array is empty.
	/// </summary>
	static T panel<T>(GameObject root, string name, params UIPageName[] pages) where T : MyPanel {
		var p = inactive(name, root.transform).AddComponent<T>();
		p.pages = pages.Select(x => (int)x).ToArray();
		return p;
	}

	/// <summary>
	/// Widgets are created active but only run once every parent up the chain is active.
	/// </summary>
	static T widget<T>(Component parent, string name) where T : Component {
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A button is a UIButton with a UISprite on the same object, and the caller gets that
	/// GameObject, which is what the panels' button fields hold.
	/// </summary>
	static GameObject button(Component parent, string name) {
		var b = widget<UIButton>(parent, name);
		b.gameObject.AddComponent<UISprite>();
		return b.gameObject;
	}
}
