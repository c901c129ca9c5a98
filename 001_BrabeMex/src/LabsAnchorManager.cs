using UnityEngine;

/// <summary>
/// Hosts the UI anchor Transform located in the Anchor Table Prefab.
/// </summary>
public class LabsAnchorManager : MonoBehaviour
{
    public static LabsAnchorManager Instance { get; private set; } 

    public Transform uiAnchor;
    public bool playerIsSitting = true;

    private void Awake()
    {
        // The first instance to wake wins. Only the component is destroyed, and the earlier
        // instance is kept even if it is in another scene.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }
}
