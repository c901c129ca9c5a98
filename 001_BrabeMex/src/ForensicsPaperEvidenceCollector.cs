/*
 * When a collider tagged PowderSample touches the paper, its drug type and material are copied
 * onto the paper's own powder object. The curved paper mesh is swapped in and the powder is shown.
 */
using UnityEngine;
using BrabeMex.Misc;

public class ForensicsPaperEvidenceCollector : MonoBehaviour
{
    [SerializeField] private MeshFilter meshFilter;
    [SerializeField] private ForensicDrugEvidence powderOnPaper;
    [SerializeField] private MeshRenderer powderOnStripMeshRenderer;
    [SerializeField] private Mesh curvedPaperMesh;

    [SerializeField] private AudioSource powderCollectionSound;

    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.IsTaggedAs("PowderSample"))
        {
            // Reads the evidence from the entering collider's own object, not from an attached
            // rigidbody.
            ForensicDrugEvidence powderEvidence = other.GetComponent<ForensicDrugEvidence>();
            powderOnPaper.drugType = powderEvidence.drugType;
            
            meshFilter.mesh = curvedPaperMesh;
            powderOnStripMeshRenderer.material = powderEvidence.powderMaterial;
            powderOnPaper.gameObject.SetActive(true);

            // The sound is optional; without it the collection still happens.
            if(powderCollectionSound != null)
            {
                powderCollectionSound.Play();
            }
        }
    }
}
