/*
 * Sets the sortingOrder of every child SpriteRenderer from this object's position, so lower y and
 * lower x draw in front. Calling refresh() makes the next LateUpdate re-collect the renderers.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteDepthController : MonoBehaviour {
	public float offset;
	SpriteRenderer[] srArr;
	int order;
	bool doRefresh;
	void Start () {
		refresh ();
	}
	public void refresh(){
		doRefresh = true;
	}
	void LateUpdate () {
		if (doRefresh){
			srArr = GetComponentsInChildren<SpriteRenderer>();
		}
        refreshDepth();
		doRefresh = false;
	}

	void refreshDepth(){
        // For example, y = 1.23 with offset 0 gives -12 and x = 3.5 gives -3, so the order is -15;
        // a tenth of a unit in y counts as much as a whole unit in x.
        int baseOffset = -Mathf.FloorToInt((transform.position.y + offset) * 10);
        int baseOffsetX = -Mathf.FloorToInt(transform.position.x);
        int newOrder = baseOffsetX + baseOffset;
		// Renderers are written and destroyed ones pruned when the computed order changes or after
		// a refresh.
		if (doRefresh || order != newOrder){
			order = newOrder;
			if (srArr != null){
				bool doScan = false;
				for (int i = 0;i < srArr.Length; i ++){
					if (srArr[i] == null){
						doScan = true;
						continue;
					}
					srArr[i].sortingOrder = order;
				}
				if (doScan){
					List<SpriteRenderer> li = new List<SpriteRenderer>(srArr);
					for (int i = li.Count -1; i >= 0; i --){
						if (li[i] == null){
							li.RemoveAt(i);
						}
					}
					srArr = li.ToArray();
				}
			}
		}
	}
}
