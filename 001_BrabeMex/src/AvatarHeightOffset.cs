using UnityEngine;

/// <summary>
/// Hides child 1 of the spawned avatar once, on the first LateUpdate.
/// </summary>
public class AvatarHeightOffset : MonoBehaviour
{
   private bool fetchChild;
   
   void LateUpdate()
    {
        if (!fetchChild)
        {
            DisableAvatar();
        }
    }

    // Make sure we turn off the child at index 1
    void DisableAvatar() 
    {
        // The flag is set before Find, so a missing avatar throws once and there is no retry.
        fetchChild = true;
        GameObject.Find("UMA Half Body Base Prefab(Clone)").transform.GetChild(1).gameObject.SetActive(false);
    }

}
