using UnityEngine;

/// <summary>
/// Tracks the washcloth's wet and soapy state for the bed bath and respawns it if it reaches the
/// ground.
/// </summary>
public class WashClothTrigger : MonoBehaviour
{
    [SerializeField] private BathBasinWaterTrigger bathBasinWaterTrigger;
    [SerializeField] private Transform Spawntransform;

    public MeshRenderer meshRenderer;
    public Material baseMaterial;
    public Material wetMaterial;
    public Material soapMaterial;

    public bool isWet = false;
    public bool hasSoap = false;

    public AudioSource dripping;
    public AudioSource soapDispenser;
    // Start is called before the first frame update
    void Start()
    {
        isWet = false;
        meshRenderer = GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Drench or soap the wash cloth via trigger
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerEnter(Collider other)
    {
        // 1. Make wash cloth wet
        if (other.name == "Water Trigger" && bathBasinWaterTrigger.GetBathBool() == true)
        {
            Debug.Log("Washcloth is wet");
            isWet = true;
            hasSoap = false;
            dripping.Play();
            meshRenderer.material = wetMaterial;
        }
        // 2. Make wash cloth soapy via basin trigger
        if (isWet && other.name == "Bubbles")
        {
            hasSoap = true;
            meshRenderer.material = soapMaterial;
        }
        // Teleport washcloth back respawn if exited
        if (other.tag == "TeleportGround")
        {
            gameObject.transform.position = Spawntransform.position;
        }
    }
}
