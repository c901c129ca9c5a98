using System;

/// <summary>
/// Global reveal registry:
/// - If a piece type has been unlocked once, it should always spawn in the palette,
///   regardless of timeline results.
/// </summary>
public static class AlgebraPieceRevealRegistry
{
    private static bool[] _unlocked;

    private static void EnsureInit()
    {
        if (_unlocked != null) return;
        // Sized once from the enum count; this assumes the enum values run from 0 without gaps,
        // because they are used directly as indices.
        _unlocked = new bool[Enum.GetValues(typeof(AlgebraPieceType)).Length];
    }

    public static bool IsUnlocked(AlgebraPieceType type)
    {
        EnsureInit();
        // A value cast from outside the enum range throws an IndexOutOfRangeException.
        return _unlocked[(int)type];
    }

    public static void Unlock(AlgebraPieceType type)
    {
        EnsureInit();
        _unlocked[(int)type] = true;
    }

    public static void ResetAll()
    {
        EnsureInit();
        // Only clears the flags; the array and its length stay the same.
        Array.Clear(_unlocked, 0, _unlocked.Length);
    }
}
