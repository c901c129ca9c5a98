/*
 * Handles a towel that can be grabbed, flattened and steamed by an iron. Grabbing plays a randomly
 * pitched cloth sound and, while the manager has no first cloth placed, activates the first towel
 * place point. When marked as the top towel, it tracks overlapping colliders tagged IronBase,
 * starting the iron's steam on first contact and stopping it when the last one leaves.
 */
using UnityEngine;
using Autohand;
using BrabeMex.Misc;
using System.Collections.Generic;

public class ForensicsCloth : MonoBehaviour
{
    [Header("Manager")]
    [SerializeField] private TowelPlacepointManager towelPlacepointManager;

    [Header("Mesh Stuff")]
    [SerializeField] private MeshFilter thisMeshFilter;
    [SerializeField] private Mesh flatMesh;
    [SerializeField] private Vector3 flatScale;

    [Header("Colliders")]
    [SerializeField] private TriggerDelegateObject steamIronTrigger;
    [SerializeField] private GameObject flatCollider;
    [SerializeField] private GameObject foldedCollider;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;

    private List<GameObject> collidingIronBaseObjects;
    private ForensicsSteamIron cachedIron;
    public bool isTopTowel { get; set; }

    private Grabbable grabComponent;

    void Start() {
        collidingIronBaseObjects = new List<GameObject>();

        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;

        steamIronTrigger.OnTriggerEnterEvent += TriggerEnter;
        steamIronTrigger.OnTriggerExitEvent += TriggerExit;
    }

    private void OnGrab(Hand hand, Grabbable grabbable) {
        PlayClothSound();

        if (towelPlacepointManager.firstClothPlaced == null) {
            towelPlacepointManager.ActivateFirstTowelPlacepoint();
        }
    }

    public void Flatten() {
        grabComponent.handType = HandType.none;

        thisMeshFilter.mesh = flatMesh;
        transform.localScale = flatScale;
        // The folded and flat colliders are swapped as a pair so that only the flat one is active
        // after flattening.
        foldedCollider.SetActive(false);
        flatCollider.SetActive(true);

        PlayClothSound();
    }

    private void TriggerEnter(Collider other) {
        if (isTopTowel && other.gameObject.IsTaggedAs("IronBase")) {
            // Keeping a list rather than a flag means an iron with several base colliders keeps
            // steaming until all of them have left.
            collidingIronBaseObjects.Add(other.gameObject);

            if (cachedIron == null) {
                // The iron is found through the collider's attached Rigidbody, so the IronBase
                // collider must belong to a body carrying ForensicsSteamIron.
                cachedIron = other.attachedRigidbody.GetComponent<ForensicsSteamIron>();
                cachedIron.StartSteam();
            }
        }
    }

    private void TriggerExit(Collider other) {
        if (isTopTowel && other.gameObject.IsTaggedAs("IronBase")) {
            collidingIronBaseObjects.Remove(other.gameObject);

            if (collidingIronBaseObjects.Count == 0 && cachedIron != null) {
                cachedIron.StopSteam();
                cachedIron = null;
            }
        }
    }

    public void PlayClothSound() {
        audioSource.pitch = Random.Range(0.85f, 1.15f);
        audioSource.Play();
    }
}
