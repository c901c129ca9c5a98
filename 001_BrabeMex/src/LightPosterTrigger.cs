/*
 * Shows a poster object only while a collider named "Light" is inside the trigger and the
 * flashlight is on.
 */
using UnityEngine;

public class LightPosterTrigger : MonoBehaviour
{
    [SerializeField] GameObject lightObject;
    [SerializeField] FlashLightModifier flashlight;

    private void Update()
    {
        // Checked every frame, so switching the flashlight off while it is still inside hides the
        // poster at once.
        if (!flashlight.isFlashlightOn())
        {
            lightObject.SetActive(false);
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        // Any other collider entering hides the object as well, even while the light is still
        // inside.
        if (other.name == "Light" && flashlight.isFlashlightOn())
        {
            lightObject.SetActive(true);
        }
        else
        {
            lightObject.SetActive(false);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.name == "Light")
        {            
            lightObject.SetActive(false);
        }
    }

}
