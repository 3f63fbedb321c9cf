// Stand-in for NGUI (the UI widget library): widgets keep their values, a grid lays out, a click reaches onClick.
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour {
    public int width = 100, height = 20;
}

public class UILabel : UIWidget {
    public string text = "";
}

public class UISprite : UIWidget { }

public class UIInput : MonoBehaviour {
    public string text = "";
}

public class UIScrollBar : MonoBehaviour {
    public float scrollValue;
}

public class UIFont : MonoBehaviour {
    public UIFont replacement;
}

public class UIButton : MonoBehaviour {
    public bool isEnabled = true;
}

public class UIGrid : MonoBehaviour {
    public float cellWidth = 200, cellHeight = 40;
    public int maxPerLine;

    // Active children in rows of maxPerLine (0: one per row), top to bottom.
    public void Reposition() {
        int i = 0;
        foreach (var t in Enumerable.Range(0, transform.childCount).Select(transform.GetChild).Where(t => t.gameObject.activeSelf)) {
            int per = maxPerLine > 0 ? maxPerLine : 1;
            t.localPosition = new Vector3(i % per * cellWidth, -(i / per) * cellHeight, 0);
            i++;
        }
    }
}

public class UIEventListener : MonoBehaviour {
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go) {
        return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
    }
}

public static class UICamera {
    // The player's click: nothing happens on a hidden object or a disabled button.
    public static void Click(GameObject go) {
        var button = go.GetComponent<UIButton>();
        var listener = go.GetComponent<UIEventListener>();
        if (go.activeInHierarchy && (button == null || button.isEnabled) && listener != null && listener.onClick != null) {
            listener.onClick(go);
        }
    }
}

public static class NGUIMath {
    // Bounds of the widgets under t, in t's space, from their positions and sizes (pivot at the centre).
    public static Bounds CalculateRelativeWidgetBounds(Transform t) {
        var widgets = t.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        foreach (var w in widgets) {
            var c = w.transform.position - t.position;
            minX = Mathf.Min(minX, c.x - w.width / 2f); maxX = Mathf.Max(maxX, c.x + w.width / 2f);
            minY = Mathf.Min(minY, c.y - w.height / 2f); maxY = Mathf.Max(maxY, c.y + w.height / 2f);
        }
        return new Bounds(new Vector3((minX + maxX) / 2, (minY + maxY) / 2, 0), new Vector3(maxX - minX, maxY - minY, 0));
    }
}
