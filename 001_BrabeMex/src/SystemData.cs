/*
 * Asset pairing a card's translation key with the name of its body system.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SystemData", menuName = "ScriptableObjects/SystemData", order = 8)]
public class SystemData : ScriptableObject
{
    public string TranslationKey;
    public string System;
}
