/*
 * Stores only a GUID string that Unity serializes; null or empty input is kept as an empty string.
 * Because GameObjectAsset is always null here, IsMissing is true exactly when a GUID is set.
 */
using System;

[Serializable]
public struct GameObjectAssetReference : IGuidReference
{
    [UnityEngine.SerializeField]
    private string guid;
    
    public GameObjectAssetReference(object asset)
    {
        this.guid = string.Empty;
    }

    public UnityEngine.GameObject GameObjectAsset => null;

    public string GUID => !string.IsNullOrEmpty(guid) ? this.guid : string.Empty;

    public bool IsMissing => !string.IsNullOrEmpty(this.guid) && this.GameObjectAsset == null;

    public bool IsValid => !string.IsNullOrEmpty(this.guid);

    public void SetFromGUID(string guid) => this.guid = string.IsNullOrEmpty(guid) ? string.Empty : guid;
}
