/*
 * Defines InteractorInfo, which carries a read-only InfoType, and a Cast extension that returns
 * the info as a given type, or that type's default when the info is not of it.
 */
using System;

public static class InteractionExtensions
{

    public static T Cast<T>(this InteractorInfo info)
    {
        // When T is a class and the type does not match, the result is null, so callers have to
        // check it.
        if(info is T)
        {
            return (T)(object)info;
        }
        return default;
    }
}

/// <summary>
/// Base class for interactor information.
/// </summary>
public class InteractorInfo
{
    public enum InfoType
    {
        Default,
        Controller,
    }

    /// <summary>
    /// Readonly and assigned nowhere in this class, so by C# rules it stays Default, even in
    /// derived types.
    /// </summary>
    public readonly InfoType type;
}
