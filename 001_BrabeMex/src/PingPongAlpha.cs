using UnityEngine;

/// <summary>
/// Pulses the material's base color alpha between 0 and highlightIntensity.
/// </summary>
public class PingPongAlpha : MonoBehaviour
{
    // Serialized variable to control the highlight intensity
    [SerializeField]
    private float highlightIntensity = 0.5f;
    
    // Serialized variable to control the speed of the back-and-forth effect
    [SerializeField]
    private float pingPongSpeed = 2f;

    private Material material;
    private Color originalColor;
    private Renderer renderComponent;

    void OnEnable()
    {
        // Get the renderer component attached to this GameObject
        renderComponent = GetComponent<Renderer>();

        // Check if the object has a renderer
        if (renderComponent == null)
        {
            Debug.LogError("No Renderer found on this GameObject!");
            // Keeps Update from running without a material.
            enabled = false; // Disable the script if no Renderer is found
            return;
        }

        // Get the material and original color (Base Color)
        material = renderComponent.material;
        originalColor = material.GetColor("_BaseColor");
    }

    // Update is called once per frame
    void Update()
    {
        // Create a ping-pong effect using Mathf.PingPong and modulate the alpha value
        float newAlpha = Mathf.PingPong(Time.time * pingPongSpeed, highlightIntensity);

        // Set the new color with only the alpha modified
        Color newColor = new Color(originalColor.r, originalColor.g, originalColor.b, newAlpha);
        material.SetColor("_BaseColor", newColor);
    }

    // Restore the original color when the GameObject is disabled
    void OnDisable()
    {
        if (material != null)
        {
            // Restores the alpha captured in OnEnable.
            material.SetColor("_BaseColor", originalColor);
        }
    }
}
