/*
 * Shows energy on a muscle by colour. While energyStarted is set and the energyTotal transform has
 * a positive y scale, the renderer gets its own copy of the highlight material. That copy is
 * tinted from green at scale 1 toward red as the scale drops, with alpha equal to the scale, and
 * the same colour goes to the shared energyMaterial. At scale 0 the original material returns and
 * energyStarted clears, so Energy must set it again.
 */
using UnityEngine;

public class MuscleEnergy : MonoBehaviour
{
    [SerializeField] private Material highlightMaterial;
    [SerializeField] private Material energyMaterial;
    [SerializeField] private Transform energyTotal;

    private SkinnedMeshRenderer skinnedMeshRenderer;

    private Material originalMaterial;
    private Material highlightInstance;

    private Shader highlight;
    private Shader normal;

    public bool isHighlighted;
    public bool energyStarted;
    void Start()
    {
        highlight = Shader.Find("BrareVio/AlwaysOnTop");
        normal = Shader.Find("UniversalRenderPipeline/Lit");
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        originalMaterial = skinnedMeshRenderer.material;
    }

    public float duration = 1.0f;

    private void Update()
    {
        float delta = Mathf.Abs(energyTotal.localScale.y - 1f);

        if (energyTotal.localScale.y > 0f && energyStarted)
        {
            // A per-renderer copy, made once, so changing its colour
            // leaves the shared highlight asset alone.
            if (highlightInstance == null)
                highlightInstance = new Material(highlightMaterial);
            skinnedMeshRenderer.sharedMaterial = highlightInstance;

            Material material = highlightInstance;
            Color currentColor = material.GetColor("_MainColor");
            Color newColor = new Color(currentColor.r, currentColor.g, currentColor.b, energyTotal.localScale.y);

            // Example: a scale of 0.75 gives delta 0.25, a quarter of the way from green to red,
            // and the next line sets alpha to 0.75.
            newColor = Color.Lerp(Color.green, Color.red, delta);
            newColor = new Color(newColor.r, newColor.g, newColor.b, energyTotal.localScale.y);

            material.SetColor("_MainColor", newColor);

            energyMaterial.SetColor("_MainColor", newColor);

        }
        else if (energyStarted)
        {
            skinnedMeshRenderer.material = originalMaterial;
            energyStarted = false;
        }
    }

    private void OnDestroy()
    {
        if (highlightInstance != null)
            Destroy(highlightInstance);
    }
}
