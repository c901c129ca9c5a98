/*
 * Switches a grabbable flashlight's spotlight on and off when the holding hand squeezes. It swaps
 * the renderer between its original material and an emissive copy and plays the matching sound;
 * subclasses can extend TurnOn and TurnOff.
 */
using Autohand;
using UnityEngine;

public class Flashlight : MonoBehaviour
{
    protected Grabbable grabComponent;
    [SerializeField]
    protected Light spotLight;
    [SerializeField]
    protected AudioSource lightOnSound;
    [SerializeField]
    protected AudioSource lightOffSound;

    [SerializeField]
    protected MeshRenderer meshRenderer;
    [SerializeField]
    protected Texture2D flashlightEmissionMap;

    protected Material flashlightOffMaterial;
    protected Material flashlightOnMaterial;
    
    protected bool flashlightOn;
    
    private ForensicsPhotosManager forensicsPhotosManager;


    /// <summary>
    /// Inspector test button; unlike ToggleLight, it skips the camera check.
    /// </summary>
    [NaughtyAttributes.Button("Toggle")]
    void ToggleTest()
    {
        if(this.spotLight.enabled == false)
        {
            TurnOn();
        }else{
            TurnOff();
        }
    }
    

    protected virtual void Start()
    {
        this.grabComponent = this.GetComponent<Grabbable>();
        this.grabComponent.onSqueeze.AddListener(this.ToggleLight);
        
        // The renderer's current material is kept as the off state, and a copy with the emission
        // map and emission keyword enabled becomes the on state.
        this.flashlightOffMaterial = this.meshRenderer.material;
        this.flashlightOnMaterial = new Material(this.flashlightOffMaterial);
        this.flashlightOnMaterial.SetTexture("_EmissionMap", this.flashlightEmissionMap);
        this.flashlightOnMaterial.EnableKeyword("_EMISSION");
        
        if (FindFirstObjectByType<ForensicsPhotosManager>()) {
            this.forensicsPhotosManager = FindFirstObjectByType<ForensicsPhotosManager>();
        }
    }

    protected void ToggleLight(Hand hand, Grabbable grabbable)
    {
        // Squeezing does nothing if no ForensicsPhotosManager was found in the scene, or while it
        // reports that the camera is being held.
        if (this.forensicsPhotosManager && !this.forensicsPhotosManager.IsHoldingCamera) {
            if(this.spotLight.enabled == false)
            {
                TurnOn();
            }else{
                TurnOff();
            }
        }
    }

    protected virtual void TurnOn(){
        this.meshRenderer.material = flashlightOnMaterial;
        this.spotLight.enabled = true;
        this.lightOnSound.Play();
        this.flashlightOn = true;
    }
    
    protected virtual void TurnOff(){
        this.meshRenderer.material = flashlightOffMaterial;
        this.spotLight.enabled = false;
        this.lightOffSound.Play();
        this.flashlightOn = false;
    }

    /// <summary>
    /// Reports the flag that TurnOn and TurnOff set.
    /// </summary>
    public bool isFlashlightOn()
    {
        return flashlightOn;
    }
}
