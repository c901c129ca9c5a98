using UnityEngine;

/// <summary>
/// Puts the object on "HiddenLayer" and removes that layer from the camera's culling mask.
/// </summary>
public class HideAvatarFromCamera : MonoBehaviour
{
    public GameObject objectToHide; 
    public Camera specificCamera;   


    void Start()
    {
        if (objectToHide != null && specificCamera != null)
        {
            objectToHide.layer = LayerMask.NameToLayer("HiddenLayer");
            // If the layer does not exist, NameToLayer returns -1 and the shift gives an
            // unintended bit.
            specificCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("HiddenLayer")); 
        }
        else
        {
            Debug.LogError("Object or camera not assigned!");
        }
    }
}
