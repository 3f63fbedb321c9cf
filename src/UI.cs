using System.Linq;
using UnityEngine;

/// <summary>
/// The UI root: shows the panels of one page at a time; dialogs (panels of no page) stay as they are.
/// </summary>
public class UI : MonoBehaviour {
	public int page;

	void Awake() {
		MyApp.instance.ui = this;
	}

	public void switchPage(UIPageName name) {
		switchPage((int)name);
	}

	public void switchPage(int page) {
		this.page = page;
		foreach (MyPanel panel in GetComponentsInChildren<MyPanel>(true)) {
			if (panel.pages.Length == 0) {
				continue;
			}
			if (panel.pages.Contains(page)) {
				panel.show();
			} else {
				panel.hide();
			}
		}
	}

	public T getUI<T>() where T : MyPanel {
		return GetComponentsInChildren<T>(true)[0];
	}

	public void showInGameUI(bool b) {
		foreach (MyPanel panel in GetComponentsInChildren<MyPanel>(true)) {
			if (panel.inGame) {
				if (b) {
					panel.show();
				} else {
					panel.hide();
				}
			}
		}
	}
}

public class UIBase : MonoBehaviour {
	protected MyApp myApp { get { return MyApp.instance; } }

	void Start() {
		start();
	}

	void Update() {
		update();
	}

	protected virtual void start() {
	}

	protected virtual void update() {
	}

	protected string getStr(string key) {
		return myApp.getStr(key);
	}
}

public class MyPanel : UIBase {
	// The pages that show this panel; none for a dialog.
	public int[] pages = new int[0];
	public bool inGame;
	protected UI ui { get { return myApp.ui; } }
	protected NetManager net { get { return myApp.net; } }

	public void show() {
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
			onShow();
		}
	}

	public void hide() {
		if (gameObject.activeSelf) {
			gameObject.SetActive(false);
			onHide();
		}
	}

	protected virtual void onShow() {
	}

	protected virtual void onHide() {
	}

	protected UIEventListener getEvent(GameObject go) {
		return UIEventListener.Get(go);
	}

	protected UIEventListener getEvent(Component c) {
		return UIEventListener.Get(c.gameObject);
	}

	protected void setButtonEnabled(GameObject button, bool b) {
		button.GetComponent<UIButton>().isEnabled = b;
	}

	protected void clearContainer(UIGrid grid) {
		while (grid.transform.childCount > 0) {
			Destroy(grid.transform.GetChild(0).gameObject);
		}
	}

	/// <summary>
	/// Makes arr hold count items: new ones are cloned from prefab into the grid, extra ones destroyed.
	/// </summary>
	protected void resizeList<T>(ref T[] arr, int count, T prefab, UIGrid grid) where T : Component {
		T[] list = new T[count];
		for (int i = 0; i < Mathf.Max(count, arr.Length); i++) {
			if (i >= count) {
				Destroy(arr[i].gameObject);
			} else if (i < arr.Length) {
				list[i] = arr[i];
			} else {
				list[i] = Instantiate(prefab, grid.transform);
				list[i].gameObject.SetActive(true);
			}
		}
		arr = list;
	}
}
