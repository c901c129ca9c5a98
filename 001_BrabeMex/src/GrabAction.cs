/*
 * Empty asset type, creatable from the asset menu, with no fields.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Task Data", menuName = "ScriptableObjects/Grab Action", order = 100)]
public class GrabAction : ScriptableObject
{
}
