/*
 * Asset with a title and description that the inventory menu shows.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "newItem", menuName = "Utility/Item")]
public class Item : ScriptableObject
{
    public string title;
    public string desc;
}
