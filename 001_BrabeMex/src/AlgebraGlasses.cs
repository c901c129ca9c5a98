/*
 * Grabbable glasses that are put on when they touch a head-tagged trigger or are squeezed while
 * held. Putting them on hides their mesh, releases them from the hand, freezes the rigidbody and
 * switches on the glasses HUD found at Awake. Grabbing them again while they are marked as on the
 * head shows the mesh again.
 */
using Autohand;
using UnityEngine;
using BrabeMex.Misc;

public class AlgebraGlasses : MonoBehaviour{
    [SerializeField] private TriggerDelegateObject glassesTrigger;
    [SerializeField] private MeshRenderer meshRenderer;
    
    private BoxCollider headTrigger;
    private Rigidbody rb;
    private Grabbable grabbable;
    private bool isOnHead;
    
    private Vector3 positionOffset = new Vector3(0, 0.0116f, -0.0328f);
    private Vector3 rotationOffset = new Vector3(-80.542f, 0, 0);

    private AlgebraGlassesHUD hud;

    private void Awake(){
        rb = GetComponent<Rigidbody>();
        grabbable = GetComponent<Grabbable>();
        glassesTrigger.OnTriggerEnterEvent += OnGlassesTriggerEnter;

        grabbable.onGrab.AddListener(OnGrab);
        grabbable.onSqueeze.AddListener(PutGlassesOnHead);

        // Inactive objects are included in the search because the HUD may stay inactive until the
        // glasses are put on.
        hud = FindFirstObjectByType<AlgebraGlassesHUD>(FindObjectsInactive.Include);
    }

    public void InitializeFromVendingMachine(BoxCollider headTrigger){
        this.headTrigger = headTrigger;
    }

    private void OnGlassesTriggerEnter(Collider other){
        if (other.gameObject.IsTaggedAs("Head_Trigger")){
            PutGlassesOnHead();
        }
    }

    /// <summary>
    /// This is the trigger path; unlike the squeeze overload, it writes no lab-report entry.
    /// </summary>
    private void PutGlassesOnHead(){
        isOnHead = true;
        meshRenderer.gameObject.SetActive(false);
        grabbable.ForceHandsRelease();
        rb.isKinematic = true;
        hud.gameObject.SetActive(true);
        hud.ActivateHUD();
    }

    /// <summary>
    /// This is the squeeze handler. Its grabbable parameter shadows the field and refers to the
    /// object being squeezed.
    /// </summary>
    private void PutGlassesOnHead(Hand hand, Grabbable grabbable){
        isOnHead = true;
        meshRenderer.gameObject.SetActive(false);
        grabbable.ForceHandsRelease();
        rb.isKinematic = true;
        LabReport.Instance.AddWithTimeStamp("Put cyber glasses on");
        hud.gameObject.SetActive(true);
        hud.ActivateHUD();
    }

    private void OnGrab(Hand hand, Grabbable grabbable){
        // Nothing here clears isOnHead or the kinematic flag, so every later grab shows the mesh
        // again while the body stays kinematic.
        if (isOnHead){
            meshRenderer.gameObject.SetActive(true);
        }
    }
}
