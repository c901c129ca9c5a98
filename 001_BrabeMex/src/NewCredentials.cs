/// <summary>
/// Sealed class with no members, holding no data or behavior.
/// </summary>
public sealed class NewCredentials
{
}
