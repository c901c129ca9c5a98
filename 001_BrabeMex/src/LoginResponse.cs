using UnityEngine;

/// <summary>
/// Just checks if we're logged in properly.
/// </summary>
[System.Serializable]
public class LoginResponse
{
    /// <summary>
    /// Check if we're logged in properly.
    /// </summary>
    public bool logged_in;
}
