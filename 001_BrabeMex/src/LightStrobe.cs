/*
 * Toggles this object's Light on and off on a countdown timer, either fixed or picked at random.
 * On a ceiling light, the mesh's emission keyword follows the light's state. A ceiling light stays
 * off for only 0.1 to 0.3 seconds before it turns back on.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public partial class LightStrobe : MonoBehaviour
{
    [ShowIf(nameof(isTimerRandom))]
    [SerializeField]
    private float minTime;

    [ShowIf(nameof(isTimerRandom))]
    [SerializeField]
    private float maxTime;

    [SerializeField]
    private bool isTimerRandom;

    [SerializeField]
    private bool isCeilingLight;

    [ShowIf(nameof(isCeilingLight))]
    [SerializeField]
    private MeshRenderer lightMeshRenderer;

    /// <summary>
    /// A per-light material, so emission changes affect only this renderer.
    /// </summary>
    Material lightMaterialCopy;

    [HideIf(nameof(isTimerRandom))]
    [SerializeField]
    private float timer;
    Light lightComponent;
    private void Start()
    {
        // With a random timer the first period is picked from Random.Range(minTime, maxTime);
        // a non-random timer keeps its inspector value and min and max are then set to it.
        if(isTimerRandom)
        {
            timer = Random.Range(minTime, maxTime);
        }
        lightComponent = GetComponent<Light>();

        if(isCeilingLight)
        {
            lightMaterialCopy = new Material(lightMeshRenderer.material);
            lightMeshRenderer.material = lightMaterialCopy;
        }

        if(!isTimerRandom)
        {
            // Setting min and max both to timer lets the shared Random.Range calls below return
            // the fixed period, so a timer of 2 toggles about every 2 seconds.
            minTime = timer;
            maxTime = timer;
        }
    }

    private void Update()
    {
        FlickerLights();
    }


    private void FlickerLights()
    {
        // The toggle happens in the frame after the countdown reaches zero or below, so periods
        // run up to one frame long.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            lightComponent.enabled = !lightComponent.enabled;

            if (lightComponent.enabled)
            {
                timer = Random.Range(minTime, maxTime);

                if(isCeilingLight)
                {
                    lightMeshRenderer.material.EnableKeyword("_EMISSION");
                }

            }
            else
            {
                if(isCeilingLight)
                {
                    lightMeshRenderer.material.DisableKeyword("_EMISSION");

                    // A short off period gives a ceiling light its flicker, whatever minTime and
                    // maxTime are.
                    timer = Random.Range(0.1f, 0.3f);
                }
                else
                {
                    timer = Random.Range(minTime, maxTime);
                }

            }
        }
    }
   
}
