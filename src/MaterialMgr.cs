/*
 * Swaps the renderer's shader, main texture and color between named presets and a "default" preset
 * captured from the renderer's material in Awake. switchTo does nothing when the name is already
 * current, and an unknown name restores the default. A preset without a shader or texture falls
 * back to the default's. The static overload applies one name to every manager in an array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MaterialInfo{
    public string name;
    public Shader shader;
    public Texture tex;
    public Color color = Color.white;
}

public class MaterialMgr : MonoBehaviour {
    public MaterialInfo[] arr;
    MaterialInfo defaultMat;
    string currName;
    Dictionary<string, MaterialInfo> dic = new Dictionary<string, MaterialInfo>();

    public static void switchTo(MaterialMgr[] arr, string name) {
        if (arr != null) {
            for (int i = 0; i < arr.Length; i++) {
                arr[i].switchTo(name);
            }
        }
    }

    void Awake() {
        for (int i = 0; i < arr.Length; i++) {
            // Dictionary.Add throws on a repeated name, including a preset called "default", since
            // that key is added after this loop.
            dic.Add(arr[i].name, arr[i]);
        }
        Material m = GetComponent<Renderer>().material;
        defaultMat = new MaterialInfo();
        defaultMat.name = "default";
        defaultMat.shader = GetComponent<Renderer>().material.shader;
        // Materials without a _Color property leave the default preset white.
        if (m.HasProperty("_Color")) {
            defaultMat.color = m.color;
        }
        defaultMat.tex = GetComponent<Renderer>().material.mainTexture;
        dic.Add(defaultMat.name, defaultMat);
        currName = "default";
    }

    public void switchTo(string name) {
        if (currName != name) {
            MaterialInfo info;
            Material m = GetComponent<Renderer>().material;
            if (dic.TryGetValue(name, out info)) {
                if (info.shader) {
                    m.shader = info.shader;
                } else {
                    m.shader = defaultMat.shader;
                }
                if (info.tex) {
                    m.mainTexture = info.tex;
                } else {
                    m.mainTexture = defaultMat.tex;
                }
                m.color = info.color;
            } else {
                m.shader = defaultMat.shader;
                m.color = defaultMat.color;
                m.mainTexture = defaultMat.tex;
            }
            currName = name;
        }
    }
}
