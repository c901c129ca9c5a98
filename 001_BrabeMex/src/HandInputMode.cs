/// <summary>
/// Hand input source, with None at 0 before HandTracking and Controller.
/// </summary>
public enum HandInputMode
{
    None,
    HandTracking,
    Controller
}
