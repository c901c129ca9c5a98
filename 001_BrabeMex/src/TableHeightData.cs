using UnityEngine;

/// <summary>
/// Keeps the table height across scene loads. Only the first instance survives.
/// </summary>
public class TableHeightData : VXRLCallbacksPun
{
    public static TableHeightData Instance { get; private set; }
    private TableHeightManager tableHeightManager;
    public float savedHeight;

    private void Awake()
    {
        // A duplicate destroys its whole GameObject, not just this component.
        if (Instance != null && Instance != this) // Destroy all instances except the first one
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject); // Persist across scenes
    }
}
