/*
 * Swaps the scene's skybox between a lab material and a field material when each method is called.
 */
using UnityEngine;

public class ForensicsSkyboxManager : MonoBehaviour {
    [SerializeField] private Material labSkybox;
    [SerializeField] private Material fieldSkybox;

    public void ActivateLabSkybox() {
        RenderSettings.skybox = labSkybox;
    }
    
    public void ActivateFieldSkybox() {
        RenderSettings.skybox = fieldSkybox;
    }
}
