/*
 * Organ asset: name and description text and keys, plus its body system.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OrganData", menuName = "ScriptableObjects/OrganData", order = 6)]
public class OrganData : ScriptableObject
{
    public string Organ;
    [TextArea]
    public string Description;
    public string OrganTranslationKey;
    public string DescTranslationKey;
    public string System;
}
