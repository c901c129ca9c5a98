/*
 * Per-hazard data: whether it is a correct fire hazard, plus its list icon and label.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FSRaycastable", menuName = "ScriptableObjects/FSRaycastable")]
public class FSRaycastableSO : ScriptableObject
{
    public bool correctFireHazard;
    public Sprite icon;
    public string name;
}
