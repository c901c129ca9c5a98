/*
 * Networked briefcase item that sets its spawn limit from its object type and mirrors its grabbed
 * state to every client through named telegrams. It also records which spawner issued it, so each
 * item is issued at most once. LazyRegister binds the telegram names to local handlers. The Send
 * calls elsewhere in the class must use the same names and the same PhotonView for those handlers
 * to run.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class BriefcaseObject : MonoBehaviourPun, ILazyTelegram
{
    public BriefcaseObjectType objectType;
    public bool isSpawnable = true;
    /// <summary>
    /// Stays 0 for any object type not listed in the switch in Start.
    /// </summary>
    public int spawnLimit { get; private set; }
    public bool isGrabbed { get; private set; }

    public bool hasBeenSpawned { get; set; }
    private WaitForSeconds delay;
    /// <summary>
    /// Stays -1 until the first successful issue, which HasBeenIssuedBySpawner checks alongside the
    /// flag.
    /// </summary>
    private int issuingSpawnerViewID = -1;

    [SerializeField] private Material hoverMaterial;
    private Grabbable grabComponent;
    private bool hasBeenIssuedFromBriefcase = false;
    private PhotonView cachedObjectPhotonView;

    private void Start()
    {
        delay = new WaitForSeconds(3);
        grabComponent = GetComponent<Grabbable>();
        // The item's own hover material replaces the grabbable's highlight, and the grab and
        // release listeners send the state over the network.
        grabComponent.hightlightMaterial = hoverMaterial;
        grabComponent.onGrab.AddListener(OnGrab);
        grabComponent.onRelease.AddListener(OnRelease);
        switch (objectType)
        {
            case BriefcaseObjectType.Swab:
                spawnLimit = 6;
                break;

            case BriefcaseObjectType.Swab_Buccal:
                spawnLimit = 6;
                break;

            case BriefcaseObjectType.Phenolphthalein:
                spawnLimit = 4;
                break;

            case BriefcaseObjectType.HydrogenPeroxide:
                spawnLimit = 4;
                break;

            case BriefcaseObjectType.DistilledWater:
                spawnLimit = 4;
                break;

            case BriefcaseObjectType.Alcohol:
                spawnLimit = 4;
                break;

            case BriefcaseObjectType.URS:
                spawnLimit = 6;
                break;

            case BriefcaseObjectType.PaperStrip:
                spawnLimit = 6;
                break;

            case BriefcaseObjectType.EvidenceMarker:
                spawnLimit = 12;
                break;

            case BriefcaseObjectType.EvidenceBag:
                spawnLimit = 22;
                break;

            case BriefcaseObjectType.TapePiece:
                spawnLimit = 20;
                break;

            case BriefcaseObjectType.MagneticApplicator:
                spawnLimit = 6;
                break;

            case BriefcaseObjectType.MagneticPowderContainer:
                spawnLimit = 6;
                break;

            case BriefcaseObjectType.FingerprintCard:
                spawnLimit = 15;
                break;

            case BriefcaseObjectType.Faraday:
                spawnLimit = 8;
                break;

            case BriefcaseObjectType.Kapak:
                spawnLimit = 15;
                break;

            case BriefcaseObjectType.HandgunBox:
                spawnLimit = 5;
                break;


            case BriefcaseObjectType.Camera:
                spawnLimit = 15;
                break;

            case BriefcaseObjectType.CardboardBox:
                spawnLimit = 10;
                break;

            default:
                break;
        }
        // Random.Range with ints excludes the upper bound, so the name is a number from 0 to 99.
        gameObject.name = Random.Range(0, 100).ToString();
    }

    private void OnEnable()
    {
        // OnEnable runs before Start, so the grabbable is fetched here as well for the networked
        // call below.
        grabComponent = GetComponent<Grabbable>();
        // Only the owning client sends the buffered root reset, so it is broadcast once and late
        // joiners still get it.
        if (photonView.IsMine)
            SetRootGrabbableNetworked();
    }

    public PhotonView ObjectPhotonView
    {
        get
        {
            // GetComponentInParent also checks this object itself, and the result is cached after
            // the first non-null lookup.
            if (cachedObjectPhotonView == null)
                cachedObjectPhotonView = GetComponentInParent<PhotonView>();

            return cachedObjectPhotonView;
        }
    }

    public bool HasBeenIssuedBySpawner(int spawnerViewID)
    {
        // Returns true only for the spawner recorded first. For example, after an issue by view
        // 12, a query with 12 gives true and one with 7 gives false.
        return hasBeenIssuedFromBriefcase && issuingSpawnerViewID == spawnerViewID;
    }

    public bool TryMarkIssuedBySpawnerNetworked(int spawnerViewID)
    {
        // Returns false when the item is already issued locally, so a second spawner cannot claim
        // it.
        if (hasBeenIssuedFromBriefcase)
            return false;

        PhotonView briefcaseObjectView = ObjectPhotonView;
        if (briefcaseObjectView == null)
        {
            Debug.LogError($"{name} cannot be marked as issued because it has no PhotonView on itself or a parent.", this);
            return false;
        }

        // The flag is set locally first and then sent only to the others, buffered, so players who
        // join later also see the item as issued.
        SetBriefcaseObjectIssued(spawnerViewID);
        if (PhotonNetwork.InRoom)
            briefcaseObjectView.SendTelegram("SetBriefcaseObjectIssued", RpcTarget.OthersBuffered, spawnerViewID);

        return true;
    }

    private void SetBriefcaseObjectIssued(int spawnerViewID)
    {
        // Ignores repeats, so the first spawner ID received is kept.
        if (hasBeenIssuedFromBriefcase)
            return;

        hasBeenIssuedFromBriefcase = true;
        issuingSpawnerViewID = spawnerViewID;
    }
    /// <summary>
    /// Turns the object on until the client is in a room and the three-second delay has passed,
    /// then turns it off again.
    /// </summary>
    private IEnumerator LetItemsSendAwakeRPCS()
    {
        gameObject.SetActive(true);

        yield return new WaitUntil(() => PhotonNetwork.InRoom == true);

        yield return delay;

        gameObject.SetActive(false);
    }


    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        SetIsGrabbedNetworked(true);
    }

    private void OnRelease(Hand hand, Grabbable grabbable)
    {
        SetIsGrabbedNetworked(false);
    }

    /// <summary>
    /// Goes to all clients, including this one, so the local state changes through the same handler
    /// as the remote states.
    /// </summary>
    private void SetIsGrabbedNetworked(bool isGrabbed)
    {
        photonView.SendTelegram("SetIsGrabbed", RpcTarget.All, isGrabbed);
    }

    private void SetIsGrabbed(bool isGrabbed)
    {
        // Kinematic is switched on whether the item is being grabbed or released.
        GetComponent<GrabbableNetworkController>().ToggleKinematicNetworked(true);
        this.isGrabbed = isGrabbed;
        if (!isGrabbed)
        {
            // On release the item is detached from any parent it was put under.
            transform.parent = null;
        }
    }
    private void SetRootGrabbableNetworked()
    {
        photonView.SendTelegram("SetRootGrabbable", RpcTarget.AllBuffered);
    }

    private void SetRootGrabbable()
    {
        // Makes the grabbable its own root and drops its parent grabbables, so it is held on its
        // own and not as part of the briefcase.
        grabComponent.rootGrabbable = grabComponent;
        grabComponent.grabbableParents.Clear();
    }

    public void LazyRegister()
    {
        Telegram.Register("SetIsGrabbed", photonView, new System.Action<bool>(SetIsGrabbed));
        Telegram.Register("SetRootGrabbable", photonView, new System.Action(SetRootGrabbable));

        // The issued handler is registered on the resolved view because
        // TryMarkIssuedBySpawnerNetworked sends on that same view. If there is none, the two
        // handlers above stay registered.
        PhotonView briefcaseObjectView = ObjectPhotonView;
        if (briefcaseObjectView == null)
        {
            Debug.LogError($"{name} requires a PhotonView on itself or a parent for networked briefcase cleanup.", this);
            return;
        }

        Telegram.Register("SetBriefcaseObjectIssued", briefcaseObjectView, new System.Action<int>(SetBriefcaseObjectIssued));
    }
}
