/*
 * A PushButton that swaps its mesh between an off and an on material, starting from offMaterial.
 * It flips once when pushed and again when the base movement ends, so the on material shows for
 * the duration of the press.
 */
using UnityEngine;

public class FlashPushButton : PushButton
{
    [SerializeField] private Material onMaterial;
    [SerializeField] private Material offMaterial;
    private MeshRenderer meshRenderer;
    private Material currentMaterial;
    // Start is called before the first frame update
    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        currentMaterial = offMaterial;
    }

    public override void Push()
    {
        base.Push();
        FlipMaterial();
    }

    protected override void EndMovement()
    {
        base.EndMovement();
        FlipMaterial();
    }

    /// <summary>
    /// Any material other than offMaterial flips back to off, so consecutive calls alternate.
    /// </summary>
    private void FlipMaterial()
    {
        if (currentMaterial == offMaterial)
        {
            currentMaterial = onMaterial;
        }
        else
        {
            currentMaterial = offMaterial;
        }

        meshRenderer.material = currentMaterial;
    }
}
