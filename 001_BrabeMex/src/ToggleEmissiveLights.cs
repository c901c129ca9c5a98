/*
 * Switches the emission of this object's first material: toggle starts true, so the call in Start
 * turns emission off and sets toggle false.
 */
using UnityEngine;

public class ToggleEmissiveLights : MonoBehaviour
{
    private Material material;
    private bool toggle = true;

    // Start is called before the first frame update
    void Start()
    {
        material = this.gameObject.GetComponent<MeshRenderer>().materials[0];
        ToggleEmissive();
    }

    void ToggleEmissive()
    {
        if(toggle == true)
        {
            material.DisableKeyword("_EMISSION");
            toggle = false;
        } else
        {
            material.EnableKeyword("_EMISSION");
            toggle = true;
        }
    }
}
