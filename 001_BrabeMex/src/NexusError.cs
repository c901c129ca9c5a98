using UnityEngine;

/// <summary>
/// Describes a message sent by the web server. Internal use only for now.
/// </summary>
[System.Serializable]
public class NexusError
{
    /// <summary>
    /// The message the web server send to us.
    /// </summary>
    public string message;

    /// <summary>
    /// Check if we need 2FA tokens to work.
    /// </summary>
    public bool is_2fa;

    /// <summary>
    /// Defaults mean an empty message and no 2FA needed.
    /// </summary>
    public NexusError()
    {
        message = "";
        is_2fa = false;
    }
}
