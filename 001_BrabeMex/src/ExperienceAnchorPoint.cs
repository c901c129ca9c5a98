/*
 * Serializable pairing of an anchor Transform with an anchored GameObject.
 */
using UnityEngine;

[System.Serializable]
public struct ExperienceAnchorPoint
{
    public Transform point;
    public GameObject anchoredObj;
}
