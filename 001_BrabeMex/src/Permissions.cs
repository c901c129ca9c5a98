/*
 * Permission bits, each a separate power of two, so they combine with | and are tested with &;
 * NONE is 0.
 */
using System;

[Flags]
public enum Permissions
{
    NONE = 0,
    SPAWN_ITEMS = 1,
    ELEVATE_OTHERS = 2,
    KICK_OTHERS = 4,
    EDIT_WHITEBOARDS = 8,
    USE_3D_PEN = 16,
    PLAY_MEDIA = 32,
    LOAD_PLOT_DATA = 64,
    END_SESSION = 128,
    PASS_ADMIN_BARRIERS = 256
}

public static class PermissionPresets
{
    /// <summary>
    /// All nine non-zero flags together, which total 511.
    /// </summary>
    public const Permissions host = Permissions.SPAWN_ITEMS | Permissions.ELEVATE_OTHERS | Permissions.KICK_OTHERS | Permissions.EDIT_WHITEBOARDS | Permissions.USE_3D_PEN | Permissions.PLAY_MEDIA | Permissions.LOAD_PLOT_DATA | Permissions.END_SESSION | Permissions.PASS_ADMIN_BARRIERS;
}
