/// <summary>
/// Texture cache outcomes, where Failed is 0 and so is the default value.
/// </summary>
public enum VXRLTextureCacheStatus
{
    Failed,
    AlreadyCurrent,
    Replaced,
    Downloaded
}
