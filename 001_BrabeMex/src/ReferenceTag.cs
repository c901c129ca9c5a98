/*
 * Empty asset type, creatable from the asset menu, whose instances hold no data.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ReferenceTag")]
public class ReferenceTag : ScriptableObject
{
}
