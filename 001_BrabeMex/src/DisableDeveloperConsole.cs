/*
 * Before the first scene loads, turns off and hides the developer console in debug builds.
 */
using UnityEngine;

internal static class DisableDeveloperConsole
{
    /// <summary>
    /// Disables developer console.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Disable()
    {
        // Release builds return immediately, so only debug builds touch the console flags.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        try
        {
            Debug.developerConsoleEnabled = false;
            Debug.developerConsoleVisible = false;
        }
        catch
        {
            // If setting the enabled flag throws, the console is still hidden.
            Debug.developerConsoleVisible = false;
        }
    }
}
