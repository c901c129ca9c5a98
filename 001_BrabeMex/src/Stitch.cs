/*
 * Handles one suture that is cut first and collected later. CutStitch sets blend shape 0 to full
 * weight and plays the scissor sound, while CollectStitch hides the mesh and plays its own sound.
 * Each runs only while its flag is false and disables the collider, and EnableCollider turns the
 * collider back on between stages.
 */
using UnityEngine;

public class Stitch : MonoBehaviour
{
    SkinnedMeshRenderer skinnedMeshRenderer;

    public bool hasBeenCut = false;
    public bool hasBeenCollected = false;

    [SerializeField]
    AudioSource audioSource;
    [SerializeField]
    AudioSource ScissorAudioSource;

    new Collider collider;

    // Start is called before the first frame update
    void Start()
    {
        // Both components come from this same object. Start must run before CutStitch,
        // CollectStitch or EnableCollider are called.
        skinnedMeshRenderer= GetComponent<SkinnedMeshRenderer>();
        collider = GetComponent<Collider>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void CutStitch()
    {
        if (!hasBeenCut)
        {
            hasBeenCut= true;
            skinnedMeshRenderer.SetBlendShapeWeight(0, 100f);
            ScissorAudioSource.Play();
            collider.enabled= false;
        }
    }

    public void CollectStitch()
    {
        if(!hasBeenCollected)
        {
            hasBeenCollected= true;
            skinnedMeshRenderer.enabled= false;
            audioSource.Play();
            collider.enabled= false; 
        }
    }

    public bool GetHasBeenCut() { return hasBeenCut; }
    public bool GetHasBeenCollected() { return hasBeenCollected; }

    public void EnableCollider()
    {
        collider.enabled= true;
    }

}
