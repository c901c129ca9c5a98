/// <summary>
/// Dialogue entry that pairs an integer id with a file and text.
/// </summary>
public struct DialogueObject 
{
    public int id;
    public string file;
    public string text;
}
