/*
 * Swaps an organ renderer's shader between the shader of shaderSwapMaterial and its own original,
 * raising the enter and exit events. highlightCounter rises on each Highlight and never falls,
 * which lets callers such as Digestable tell whether someone highlighted the organ after them.
 */
using UnityEngine;
using UnityEngine.Events;

public class OrganHighlight : MonoBehaviour
{
    [SerializeField] private Material shaderSwapMaterial;

    private Renderer renderer;
    private Shader highlight;
    private Shader normal;
    public bool isHighlighted;
    public int highlightCounter;

    public UnityEvent onEnterOrgan;
    public UnityEvent onExitOrgan;

    void Start()
    {
        highlight = shaderSwapMaterial.shader;
        renderer = GetComponent<Renderer>();
        this.highlightCounter = 0;

        normal = renderer.material.shader;
    }

    // Method to highlight the GameObject
    public int Highlight()
    {
        renderer.material.shader = highlight;
        this.isHighlighted = true;

        this.highlightCounter += 1;
        onEnterOrgan?.Invoke();

        return highlightCounter;
    }

    // Method to unhighlight the GameObject
    public void Unhighlight()
    {
        renderer.material.shader = normal;
        isHighlighted = false;

        onExitOrgan?.Invoke();
    }
}
