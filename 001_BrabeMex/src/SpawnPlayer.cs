using UnityEngine;

public class SpawnPlayer : MonoBehaviour
{
    /// <summary>
    /// Bool that tells us if these functions are to be used for the Labs build
    /// </summary>
    public bool Labs;
    /// <summary>
    /// Labs picks which spawn manager gets the call, and Delay is passed on unchanged.
    /// </summary>
    public void SpawnWithDelay(float Delay)
    {
        if (!Labs)
        {
            Player_Spawn_Manager.SpawnPlayer(Delay);
        }
        else
        {
            Player_Spawn_Manager_Labs.SpawnPlayer_LABS(Delay);
        }
        
    }

    /// <summary>
    /// Only the transform is passed on; no delay value is given here.
    /// </summary>
    public void SpawnWithDelayFixedTransform(Transform transform)
    {
        if (!Labs)
        {
            Player_Spawn_Manager.SpawnPlayerFixedTransform(transform);
        }
        else
        {
            Player_Spawn_Manager_Labs.SpawnPlayerFixedTransform_LABS(transform);
        }

    }
}
