using UnityEngine;

// Kind of like a relay station, links up any necessary events from the player to their zero g trackers
public class PlayerZeroG_Linker : MonoBehaviour
{

    [Header("State 0 = Default")]
    [Header("State 1 = Water")]
    [Header("State 2 = Zero Gravity")]
    int lastUsedProfile = 0;

    //Debugging option to play with the swimming stroke
    public void ToggleStroke(bool CanStroke)
    {
    }

    /// <summary>
    /// Swaps the currents ZeroGravityState on the Player. 0 is default, 1 is Water, 2 is Zero Gravity
    /// </summary>
    /// <param name="Profile">The new profile to sawp to.</param>
    public void SwapZeroGStates(int Profile)
    {
        // Does nothing when the handler singleton is absent, so profile swaps made before it
        // exists are dropped rather than queued.
        if (!NewZeroGravHandler.Instance)
            return;

        // Any non-zero profile enters that profile and remembers it, and 0 exits the remembered
        // one. Calling 0 twice exits the same profile twice, because lastUsedProfile is never
        // reset to 0.
        switch (Profile)
        {
            case 0:
                // If not default, exit
                if (lastUsedProfile != 0)
                {
                    NewZeroGravHandler.Instance.ExitTrigger(lastUsedProfile);
                }

                break;

            default:
                lastUsedProfile = Profile;
                NewZeroGravHandler.Instance.EnterTrigger(Profile);
                break;
        }

    }

}
