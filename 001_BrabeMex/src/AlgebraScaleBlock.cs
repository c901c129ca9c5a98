/*
 * A numbered block bound to a slot takes the slot's value, UVs and pose. Init binds the slot, and
 * enabling or Activate moves the block back onto its slot.
 */
using UnityEngine;

public class AlgebraScaleBlock : MonoBehaviour
{
    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;

    public AlgebraNumberBlockSlot slot;
    public int value;
    
    private Rigidbody body;
    private Autohand.Grabbable grab;

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
        grab = GetComponent<Autohand.Grabbable>();
    }
    private void OnEnable()
    {
        // Blocks without a slot keep their position when enabled.
        if (slot == null)
            return;

        transform.position = slot.transform.position;
        transform.rotation = slot.transform.rotation;
    }
    public void Init(AlgebraNumberBlockSlot slot)
    {
        this.slot = slot;
        // Reading meshFilter.mesh gives this renderer its own mesh instance, so the slot's UVs
        // change only this block.
        meshFilter.mesh.uv = slot.uvs;
        gameObject.name = "Number Block: " + slot.value;
        this.value = slot.value;
    }
    public void Activate()
    {
        gameObject.SetActive(true);
        meshRenderer.enabled = true;
        // Activate also re-enables the renderer, then snaps the block to the slot's pose.
        transform.position = slot.transform.position;
        transform.rotation = slot.transform.rotation;
    }
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
