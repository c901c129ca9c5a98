/*
 * Puts one material on both hand renderers, chosen by a key made of "SkinPreset" plus an index
 * into the configured material list. Start builds the key lookup, and SetColor rebuilds it if it
 * is empty. An unknown key falls back to the first material. If the list is also empty, the left
 * hand's current material is kept.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandColorCustomizer : MonoBehaviour {

    [SerializeField] Renderer handL;
    [SerializeField] Renderer handR;

    [SerializeField] Material[] handColors;

    Dictionary<string, Material> colorDictionary = new();

    void Start() {
        for (int i = 0; i < handColors.Length; i++) {
            if (colorDictionary.ContainsKey("SkinPreset"+i)) continue;
            colorDictionary.Add("SkinPreset"+i, handColors[i]);
        }
    }

    public void SetColor(string colorName) {
        if (!handL || !handR) return;
        if (colorDictionary == null || colorDictionary.Count == 0) Start();
        var newSkin = handL.material;

        if (colorDictionary.TryGetValue(colorName, out Material selectedMat)) {
            newSkin = selectedMat;
        } else {
            if (handColors.Length > 0) {
                newSkin = handColors[0];
            }
        }

        handL.material = newSkin;
        handR.material = newSkin;
    }
}
