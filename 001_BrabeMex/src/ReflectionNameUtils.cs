/// <summary>
/// Maps the full or short .NET names of Int32, Single and Boolean to their C# keywords and returns
/// any other name unchanged.
/// </summary>
public static class ReflectionNameUtils
{
    public static string GetCodeName(string typeName)
    {
        return typeName switch
        {
            "System.Int32" => "int",
            "Int32" => "int",
            "System.Single" => "float",
            "Single" => "float",
            "System.Boolean" => "bool",
            "Boolean" => "bool",
            _ => typeName
        };
    }
}
