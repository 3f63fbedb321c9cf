/*
 * Shows at most one head-hint effect for a player and fades every sprite and particle system under
 * this object together. Awake sorts the hints by level, hides their effects and splits child
 * renderers into two groups. Plain sprites get their alpha written directly. Sprites with
 * ElfColorCtrl and particles with ElfParticleAlphaCtrl receive the value through setAlpha.
 * checkHeadHint takes the player whose buffs decide which hint is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HeadHint{
    public GameObject effect;
    public string headHintName;
    public int level;
    public bool isOnlySelfVisable;
}
public class HeadHintControl : MonoBehaviour {
    public HeadHint[] hintEffect;
    IElfColorCtrl[] elfColorArr;
    SpriteRenderer[] spriteArr;
    float lastAlpha = 1;

    public void Awake() {
        // Because of the ascending sort by level, the lowest-level matching hint wins in
        // checkHeadHint.
        Array.Sort(hintEffect, (HeadHint a, HeadHint b)=>{
            return a.level.CompareTo(b.level);
        });
        for (int i = 0; i < hintEffect.Length; i++) {
            hintEffect[i].effect.SetActive(false);
        }
        // Passing true includes inactive children, so the hint effects just hidden are collected
        // as well.
        SpriteRenderer[] srs = GetComponentsInChildren<SpriteRenderer>(true);
        ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>(true);
        List<SpriteRenderer> spriteList = new List<SpriteRenderer>();
        List<IElfColorCtrl> colorList = new List<IElfColorCtrl>();
        foreach (SpriteRenderer sr in srs) {
            ElfColorCtrl ctrl = sr.GetComponent<ElfColorCtrl>();
            if (ctrl) {
                colorList.Add(ctrl);
            } else {
                spriteList.Add(sr);
            }
        }
        foreach (ParticleSystem ps in pss) {
            ElfParticleAlphaCtrl ctrl = ps.GetComponent<ElfParticleAlphaCtrl>();
            if (ctrl) {
                colorList.Add(ctrl);
            } else {
                Debug.LogWarning(string.Format("HeadHint的{0}沒有加ElfParticleAlphaCtrl", ps.gameObject), ps.gameObject);
            }
        }
        spriteArr = spriteList.ToArray();
        elfColorArr = colorList.ToArray();
    }

    public void checkHeadHint(Player p) {
        bool hasShow = false;
        for (int i = 0; i < hintEffect.Length; i++) {
            bool show = false;
            // Once one hint matches, every later hint is hidden even if it matches too. A
            // self-only hint that matches on another player still takes the slot, so that player
            // shows nothing.
            if (!hasShow && p.buffSub.checkBuffHintHead(hintEffect[i].headHintName)) {                
                if (hintEffect[i].isOnlySelfVisable) {
                    show = p.isSelf;
                } else {
                    show = true;
                }
                hasShow = true;
            }
            hintEffect[i].effect.SetActive(show);
        }
    }

    public void setAlpha(float alpha) {
        // Writes happen only when the value differs from the last one applied.
        if (lastAlpha != alpha) {
            for (int i = 0; i < spriteArr.Length; i++) {
                Color currColor = spriteArr[i].color;
                currColor.a = alpha;
                spriteArr[i].color = currColor;
            }
            for (int i = 0; i < elfColorArr.Length; i++) {
                elfColorArr[i].setAlpha(alpha);
            }
            lastAlpha = alpha;
        }
    }
}
