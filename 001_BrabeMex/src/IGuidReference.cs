/// <summary>
/// Reads an object's reference as a GUID string and sets it from one.
/// </summary>
public interface IGuidReference
{
    string GUID { get; }
    void SetFromGUID(string guid);
}
