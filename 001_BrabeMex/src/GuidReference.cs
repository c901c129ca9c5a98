using System;

/// <summary>
/// GUID-based reference used by Unity editors. Editors are responsible for resolving
/// the GUID to an actual asset. Serialized as a small struct containing a GUID string.
/// </summary>
[Serializable]
public struct GuidReference<T> : IGuidReference where T : UnityEngine.Object
{
	[UnityEngine.SerializeField]
	private string guid;

	/// <summary>
	/// The asset argument is ignored; the GUID is set only through SetFromGUID.
	/// </summary>
	public GuidReference(T asset)
	{
		this.guid = string.Empty;
	}

	public T Asset => default(T);

	public string GUID => !string.IsNullOrEmpty(this.guid) ? this.guid : string.Empty;

	/// <summary>
	/// Asset always returns default, so a reference with a GUID always reports as missing.
	/// </summary>
	public bool IsMissing => !string.IsNullOrEmpty(this.guid) && this.Asset == null;

	public bool IsValid => !string.IsNullOrEmpty(this.guid);

	public void SetFromGUID(string guid) => this.guid = string.IsNullOrEmpty(guid) ? string.Empty : guid;
}
