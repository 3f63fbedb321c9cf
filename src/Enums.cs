public enum GameMode {
	normal,
	single,
	tutor,
	tutorSoloRobot
}

public enum ExpelType {
	disconnect,
	kickOut,
	alreadyStarted
}

public enum WarningType {
	confirm,
	confirmCancel
}

public enum UIPageName {
	Lobby = 1,
	CreateRoom = 2,
	GuideForRoomList = 3,
	GuideForRoomChar = 4,
	tutor_selectRole = 5,
	MainMenu = 11
}

namespace CardsModel {
	/// <summary>
	/// The page numbers as ints, equal to UIPageName, for code that keeps a page in an int.
	/// </summary>
	public static class GamePage {
		public const int createRoom = (int)UIPageName.CreateRoom;
		public const int tutor_selectRole = (int)UIPageName.tutor_selectRole;
	}
}
