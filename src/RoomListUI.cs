/*
 * Two NGUI components for the lobby's room browser: a slot that shows one room's host, name,
 * player count, round count and progress, and a panel that builds those slots from the lobby
 * module's room list and lets the player pick one and join it. refresh() sizes the slot array to
 * match lobby.roomInfoList, wires each slot's click and fills it. The selected slot and the
 * wait-for-join flag are kept on the panel, and update() reads them every frame to enable or
 * disable the refresh and join buttons. Joining copies the room's settings into the lobby before
 * calling joinMatch, and the join button stays off until enableJoinButton() is called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;

public class RoomInfoSlot : UIBase {

    public UILabel hostPlayerField;
    public UILabel roomNameField;
    public UILabel playerCountField;
    public UILabel roundCountField;
    public UILabel progressField;
    public UISprite highlight;

    public UISprite lockImg;
    [HideInInspector]
    public RoomInfo roomInfo;

    protected override void start() {

        base.start();
        highlight.enabled = false;
        lockImg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Write-only: it only toggles the highlight sprite and stores no selection flag of its own.
    /// </summary>
    public bool isSelected {
        set {
            highlight.enabled = value;
        }
    }

    float layoutTimer = 0;

    protected override void update() {
        base.update();
        // While the timer runs, the lock is placed again every frame, so its position follows the
        // name label's measured bounds for that half second.
        if (layoutTimer > 0) {
            refreshLockPos();
            layoutTimer -= Time.deltaTime;
        }
    }

    public void set(RoomInfo roomInfo) {
        this.roomInfo = roomInfo;
        hostPlayerField.text = roomInfo.hostPlayer;
        roomNameField.text = roomInfo.name;

        if (roomInfo.name == "admin test") {
            roomNameField.text = "[66FF99]admin test[-]";
        }
        
        playerCountField.text = roomInfo.playerCount + "/" + roomInfo.playerCountMax;
        roundCountField.text = roomInfo.roundCount + "";

        string str;

        // The progress value picks the string key. For example, with roundCount 3, progress 2
        // gives "ui_roomList_round_2", and progress 4 gives "ui_roomList_round_last".
        if (roomInfo.progress <= roomInfo.roundCount) {
            str = getStr("ui_roomList_round_" + roomInfo.progress);
        } else {
            str = getStr("ui_roomList_round_last");
        }
        progressField.text = str;
        // Each set() hides the lock again. Only refreshLockPos() shows it, and that runs only
        // while layoutTimer is above zero.
        lockImg.gameObject.SetActive(false);
        // A started room is locked: its lock is laid out after the name for a moment.
        layoutTimer = roomInfo.isStarted ? 0.5f : 0;
    }

    void refreshLockPos() {
        lockImg.gameObject.SetActive(true);

        Bounds bo = NGUIMath.CalculateRelativeWidgetBounds(roomNameField.transform);
        // The x position is the label's bounds width times its scale, plus the label's x, plus a
        // 12-unit gap. For example, width 100, scale 1 and x -50 give 62.
        float pos = bo.size.x * roomNameField.transform.localScale.x +
                    roomNameField.transform.localPosition.x + 12;
        lockImg.transform.localPosition = new Vector3(pos, 0, 0);
    }
}

public class RoomListUI : MyPanel {

    public RoomInfoSlot roomInfoSlotPrefab;
    public UIGrid roomInfoContainer;
    [HideInInspector]
    public Text ipText;
    [HideInInspector]
    public InputField portField;
    public UILabel warningText;
    public GameObject createRoomBtn;
    public GameObject refreshBtn;
    public GameObject joinBtn;
    public UIInput roomNameInput;
    public ArrowField memberArrowField;
    public ArrowField roundArrowField;
    public ArrowField robotArrowField;

    /// <summary>
    /// Starts empty, and refresh() resizes it so that slot i shows lobby.roomInfoList[i].
    /// </summary>
    RoomInfoSlot[] roomInfoSlotArr = new RoomInfoSlot[0];
    RoomInfoSlot selectedSlot = null;
    LobbyModule lobby;
    public bool isRefeshing = false;
    public RoomInfo tempRoomInfo;
    bool isWaitJoinResult;

    protected override void start() {

        base.start();
        warningText.enabled = false;
        getEvent(joinBtn).onClick = onJoinRoomClick;
        getEvent(refreshBtn).onClick = onRefreshBtnClick;
        getEvent(createRoomBtn).onClick = onCreateRoomBtnClick;
        clearContainer(roomInfoContainer);
        lobby = myApp.lobbyModule;
    }

    protected override void update() {
        base.update();

        // isRefeshing is set by the refresh button and cleared only in refresh(), so the button
        // stays off until the list is rebuilt.
        if (isRefeshing || myApp.lobbyModule.isRoomListRefreshing) {
            setButtonEnabled(refreshBtn, false);
        } else {
            setButtonEnabled(refreshBtn, true);
        }

        // Join is enabled only when no join is pending, a slot is selected and that slot's room
        // has not started.
        if (isWaitJoinResult) {
            setButtonEnabled(joinBtn, false);
        } else if (selectedSlot == null) {
            setButtonEnabled(joinBtn, false);
        } else if (selectedSlot.roomInfo.isStarted) {
            setButtonEnabled(joinBtn, false);
        } else {
            setButtonEnabled(joinBtn, true);
        }
    }

    public UIScrollBar scrollBar;
    public void refresh() {
        isRefeshing = false;

        List<RoomInfo> roomInfoList = lobby.roomInfoList;
        resizeList(ref roomInfoSlotArr, roomInfoList.Count, roomInfoSlotPrefab, roomInfoContainer);

        for (int i = 0; i < roomInfoList.Count; i++) {
            RoomInfo info = roomInfoList[i];
            RoomInfoSlot infoSlot = roomInfoSlotArr[i];
            // The handler is assigned, not added, so calling refresh() again does not stack
            // duplicate handlers on reused slots.
            getEvent(infoSlot).onClick = onSlotClick;
            
            roomInfoSlotArr[i].set(info);
        }

        // After the slots are filled, the scroll bar is set back to zero and the grid is laid out
        // again.
        scrollBar.scrollValue = 0;
        roomInfoContainer.Reposition();
    }

    void onSlotClick(GameObject obj) {
        RoomInfoSlot slot = obj.GetComponent<RoomInfoSlot>();
        // The previous slot's highlight is cleared first, so at most one slot stays highlighted.
        if (selectedSlot != null) {
            selectedSlot.isSelected = false;
        }
        selectedSlot = slot;
        selectedSlot.isSelected = true;
    }

    void onCreateRoomBtnClick(GameObject obj) {
        CreateRoomUI createRoomUI = ui.getUI<CreateRoomUI>();
        createRoomUI.show();
    }

    public void onCancelCreateRoomClick() {
        setButtonEnabled(createRoomBtn, true);
    }

    void onRefreshBtnClick(GameObject obj) {
        isRefeshing = true;
        lobby.listMatch();
    }

    void onJoinRoomClick(GameObject obj) {
        connectToRoom();
    }

    void connectToRoom() {
        if (selectedSlot != null) {
            RoomInfo match = selectedSlot.roomInfo;
            tempRoomInfo = match;
            lobby.roomName = match.name;
            // The room's maximum player count is copied into lobby.playerCount.
            lobby.playerCount = match.playerCountMax;
            lobby.roundCount = match.roundCount;
            lobby.joinMatch(match);
            setButtonEnabled(joinBtn, false);
            // This flag keeps update() from re-enabling join until enableJoinButton() clears it.
            isWaitJoinResult = true;
        }
    }

    public void enableJoinButton() {
        isWaitJoinResult = false;
    }

    protected override void onShow() {
        base.onShow();
        // The default room name is built from the account's user name. Without a user name, a
        // fixed string is used.
        if (!string.IsNullOrEmpty(myApp.playerAccount.userName)) {
            roomNameInput.text = string.Format(getStr("ui_login_defaultRoomName"), myApp.playerAccount.userName);
        } else {
            roomNameInput.text = getStr("ui_login_noUsernameRoom");
        }

        setButtonEnabled(createRoomBtn, true);
        // The menu's return handler is bound again on every show.
        ui.getUI<MenuUI>().onReturnClick = onReturnClick;
    }

    protected override void onHide() {
        base.onHide();
        CreateRoomUI createRoomUI = ui.getUI<CreateRoomUI>();
        createRoomUI.hide();
    }

    void onReturnClick() {
        net.StopMatchMaker();
        ui.switchPage(UIPageName.MainMenu);
    }
}
