/// <summary>
/// Serializable pairing of an IInit with an integer priority id.
/// </summary>
[System.Serializable]
public struct InitItem
{
    public IInit init;
    public int priorityID;
}
