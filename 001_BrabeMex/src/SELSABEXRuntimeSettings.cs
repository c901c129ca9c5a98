using UnityEngine;

/// <summary>
/// ScriptableObject container for runtime settings.
/// </summary>
[CreateAssetMenu]
public class SELSABEXRuntimeSettings : ScriptableObject
{
    #region Interface

    /// <summary>
    /// Cached after the first successful load; a failed load is not cached, so each later access
    /// tries Resources again and logs again.
    /// </summary>
    private static SELSABEXRuntimeSettings _instance;

    public static SELSABEXRuntimeSettings Instance
    {
        get
        {
            if (_instance != null)

                return _instance;

            // The asset must be named "SELSABEXRuntimeSettings" and sit in a Resources folder;
            // otherwise Instance returns null.
            SELSABEXRuntimeSettings settings = Resources.Load<SELSABEXRuntimeSettings>("SELSABEXRuntimeSettings");
            if (!settings)
            {
                Debug.LogError("No SELSABEXRuntimeSettings found!");
                return null;
            }

            _instance = settings;
            return _instance;
        }
    }

    #endregion Interface

    #region Variables

    public bool AllowShopify;
    public bool ForceCorrectVersion;
    public int HeadsetTargetFPS;
    public bool DisableLoginWindow;
    public bool RenvaZoCysavo;
    public bool RenvaZoStem;

    #endregion Variables
}
