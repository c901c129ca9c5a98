using System;
using UnityEngine;

/// <summary>
/// Structure that wraps a SceneAsset by GUID (editor-only structure that serializes as a small GUID string).
/// </summary>
[Serializable]
public struct SceneAssetReference : IGuidReference
{
    [SerializeField]
    private string guid;

    /// <summary>
    /// The argument is ignored; the GUID is set only through SetFromGUID.
    /// </summary>
    public SceneAssetReference(object sceneAsset)
    {
        this.guid = string.Empty;
    }

    public object SceneAsset => null;

    public string GUID => !string.IsNullOrEmpty(this.guid) ? this.guid : string.Empty;

    /// <summary>
    /// SceneAsset is always null, so a set GUID always reads as missing.
    /// </summary>
    public bool IsMissing => !string.IsNullOrEmpty(this.guid) && this.SceneAsset == null;

    public bool IsValid => !string.IsNullOrEmpty(this.guid);

    public void SetFromGUID(string guid) => this.guid = string.IsNullOrEmpty(guid) ? string.Empty : guid;
}
