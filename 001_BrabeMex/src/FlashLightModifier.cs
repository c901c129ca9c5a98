/*
 * Drives a grabbable flashlight. Squeezing while held toggles a spotlight, swaps the mesh between
 * its original material and an emissive copy, and plays an on or off sound. Start builds the lit
 * material from the renderer's current one and then switches the light off, so it begins off.
 * Other components poll the on flag through isFlashlightOn.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;

public class FlashLightModifier : MonoBehaviour
{
    protected Grabbable grabComponent;
    [SerializeField] protected Light spotLight;
    [SerializeField] protected AudioSource lightOnSound;
    [SerializeField] protected AudioSource lightOffSound;
    [SerializeField] protected MeshRenderer meshRenderer;
    [SerializeField] protected Texture2D flashlightEmissionMap;

    protected Material flashlightOffMaterial;
    protected Material flashlightOnMaterial;

    protected bool flashlightOn = false;

    [Button("Toggle")]
    void ToggleTest()
    {
        // The toggle reads spotLight.enabled rather than flashlightOn, so the two must stay in
        // step; TurnOn and TurnOff set both together.
        if (!spotLight.enabled)
        {
            TurnOn();
        }
        else
        {
            TurnOff();
        }
    }

    protected virtual void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.onSqueeze.AddListener(ToggleLight);

        // Reading .material gives this renderer its own instance, which becomes the off material;
        // the on material copies it, adds the emission map and enables _EMISSION so the map shows.
        flashlightOffMaterial = meshRenderer.material;
        flashlightOnMaterial = new Material(flashlightOffMaterial);
        flashlightOnMaterial.SetTexture("_EmissionMap", flashlightEmissionMap);
        flashlightOnMaterial.EnableKeyword("_EMISSION");

        // Switching off here also plays the off sound once at startup.
        TurnOff();
    }

    protected void ToggleLight(Hand hand, Grabbable grabbable)
    {
        if (!spotLight.enabled)
        {
            TurnOn();
        }
        else
        {
            TurnOff();
        }
    }

    protected virtual void TurnOn()
    {
        meshRenderer.material = flashlightOnMaterial;
        spotLight.enabled = true;
        lightOnSound.Play();
        flashlightOn = true;
    }

    protected virtual void TurnOff()
    {
        meshRenderer.material = flashlightOffMaterial;
        spotLight.enabled = false;
        lightOffSound.Play();
        flashlightOn = false;
    }

    public bool isFlashlightOn()
    {
        return flashlightOn;
    }
}
