/*
 * Asset type that holds a single tag string and can be created from the ScriptableObjects/KeyTag
 * menu.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "New Task Data", menuName = "ScriptableObjects/KeyTag", order = 100)]

public class KeyTag : ScriptableObject
{
    public string Tag;
}
