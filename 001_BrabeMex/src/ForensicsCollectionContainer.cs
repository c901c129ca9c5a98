/*
 * Holds one collected piece of evidence, or a list of several, and hides itself once placed in a
 * collection box. SetStachedEvidence stores the evidence and links it back to this container.
 * PlaceContainerInBox then hides every container renderer and any UI, disables the stored
 * evidence's colliders and meshes, and deactivates the whole object three seconds later.
 */
using Autohand;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ForensicsCollectionContainer : MonoBehaviour
{
    public ForensicsCollectionContainerType containerType; //could be replaced by Tag perhaps
    [SerializeField] private bool usesDesiredEvidenceType;
    [ShowIf(nameof(usesDesiredEvidenceType))] public string desiredEvidenceTag;

    [HideInInspector] public int numEvidenceInContainer = 1;
    [Header("For Hiding Mesh")]
    public SkinnedMeshRenderer[] containerSkinnedMeshRenderers;
    public MeshRenderer[] containerMeshRenderers;

    public bool hasEvidence { get; set; }
    public bool containsDesiredEvidence { get; set; }
    public bool canContainMultipleEvidence;

    [SerializeField] private bool containsUI;
    [SerializeField][ShowIf(nameof(containsUI))] private GameObject UIParentOnObj;

    public ForensicsPhysicalEvidence stachedEvidence { get; private set; }
    public Grabbable grabComponent { get; private set; }
    public List<ForensicsPhysicalEvidence> multiplePhysicalEvidence { get; set; }
    public bool isPlacedInCollectionBox { get; set; }

    void Start() {
        grabComponent = GetComponent<Grabbable>();
        multiplePhysicalEvidence = new List<ForensicsPhysicalEvidence>();
    }
    
    //now manages the mesh of the container to be non enabled, not to be confused with the evidence
    public void PlaceContainerInBox() {
        // SetStachedEvidence must have been called first, since the stored evidence is
        // dereferenced below.
        foreach (SkinnedMeshRenderer t in containerSkinnedMeshRenderers) {
            t.enabled = false;
        }
        foreach (MeshRenderer m in containerMeshRenderers) {
            m.enabled = false;
        }

        if (containsUI) {
            UIParentOnObj.SetActive(false);
        }
        //disable container so objective state machine can tell if evidence is placed.
        StartCoroutine(DisableContainer());

        //set states for evidence
        stachedEvidence.SetCollidersActive(false);

        stachedEvidence.SetMeshesActive(false);
    }

    /// <summary>
    /// The coroutine runs on this component, so the deactivation happens only if the object stays
    /// active for the full three seconds.
    /// </summary>
    private IEnumerator DisableContainer() {
        yield return new WaitForSeconds(3f);
        gameObject.SetActive(false);
    }

    public void SetStachedEvidence(ForensicsPhysicalEvidence incomingEvidence) {
        // A later call replaces the stored evidence and points only the new evidence back here.
        stachedEvidence = incomingEvidence;
        hasEvidence = true;
        stachedEvidence.evidenceCollectionContainer = this;
    }
}
