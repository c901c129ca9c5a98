using UnityEngine;

/// <summary>
/// The player's forensics briefcase (the "ForensicsPlayerBriefcase" prefab that the tool spawn
/// manager takes out of the inventory): holds the briefcase's UI hints, shown or hidden together.
/// </summary>
public class ForensicsBriefcase : MonoBehaviour
{
    [SerializeField] private GameObject[] uiHints;

    public void SetAllUIHintsActive(bool active)
    {
        if (uiHints == null) return;
        foreach (GameObject hint in uiHints)
        {
            if (hint != null) hint.SetActive(active);
        }
    }
}
