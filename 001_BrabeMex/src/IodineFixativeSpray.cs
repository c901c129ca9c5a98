/*
 * Networks a spray bottle over Photon through named telegrams. Squeezing while the bottle is held
 * plays the spray on every client, and the master client then applies it to the sprayable surface
 * the nozzle trigger is touching. Trigger enter and exit are broadcast, so every client caches the
 * same surface. The spray itself is sent buffered, so clients that join later also receive it.
 * LazyRegister binds each telegram name to its local handler.
 */
using System.Linq;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class IodineFixativeSpray : MonoBehaviourPun, ILazyTelegram
{
    [Header("Audio")]
    [SerializeField] AudioSource sprayAudioSource;
    [SerializeField] AudioSource correctFeedbackAudioSource;

    [SerializeField] ParticleSystem sprayParticleSystem;
    [SerializeField] TriggerDelegateObject trigger;

    [Header("LiquidType")]
    [SerializeField] SpritzerLiquidType liquidType;

    [SerializeField] GameObject handle;
    [SerializeField] Transform handleDestination;
    Vector3 handleDestinationVector;
    bool isCollidingWithSprayableSurface = false;
    SprayableSurface cachedSprayableSurface;
    Grabbable grabComponent;

    Vector3 handleStartingRot;

    [Button("Test Spray")]
    void TestSpray()
    {
        photonView.SendTelegram("SprayFixative", RpcTarget.All);
    }

 
    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;
        grabComponent.OnReleaseEvent += OnRelease;
        trigger.OnTriggerEnterEvent += ParseTriggerEnterObj;
        trigger.OnTriggerExitEvent += ParseTriggerExitObj;

        handleStartingRot = Vector3.zero;
    }

    void OnGrab(Hand hand, Grabbable grabbable)
    {
        // Squeeze is listened to only while the bottle is held; release removes the handler again.
        grabComponent.OnSqueezeEvent += OnSqueeze;
    }

    void OnRelease(Hand hand, Grabbable grabbable)
    {
        grabComponent.OnSqueezeEvent -= OnSqueeze;
    }

    void OnSqueeze(Hand hand, Grabbable grabbable)
    {
        photonView.SendTelegram("SprayFixative", RpcTarget.All);
    }

    void Spray()
    {
        // The handle tilts to 39 degrees on x over 0.25 s. After 0.28 s it eases back to
        // handleStartingRot, which Start sets to zero, over 0.2 s.
        LeanTween.rotateLocal(handle, new Vector3(39, 0, 0), 0.25f);
        sprayParticleSystem.Play();
        PlaySprayAudioWithRandomPitch();

        LeanTween.delayedCall(0.28f, () => LeanTween.rotateLocal(handle, handleStartingRot, 0.2f).setEase(LeanTweenType.easeOutExpo));

        Debug.LogError(string.Format("Colliding {0} Cached {1}", isCollidingWithSprayableSurface, cachedSprayableSurface != null));

        // Every client plays the spray effects, but only the master client applies the spray, so a
        // surface gets one buffered message per spray.
        if (isCollidingWithSprayableSurface && cachedSprayableSurface != null && !cachedSprayableSurface.hasBeenSprayed && PhotonNetwork.IsMasterClient)
        {
            SendRecieveSprayBufferedNetworked(cachedSprayableSurface.gameObject.GetPhotonView().ViewID);
        }
    }

    void ParseTriggerEnterObj(Collider other)
    {
        if (other.gameObject.IsTaggedAs("SprayableSurface"))
        {
            SprayableSurface surface = other.GetComponent<SprayableSurface>();
            // Surfaces that are already sprayed are never cached, so they cannot take a second
            // spray.
            if (!surface.hasBeenSprayed)
            {
                EnterSprayableSurfaceNetworked(surface.gameObject.GetPhotonView().ViewID);
            }
        }
    }

    void EnterSprayableSurfaceNetworked(int cachedSurfaceViewID)
    {
        photonView.SendTelegram("EnterSprayableSurface", RpcTarget.All, cachedSurfaceViewID);
    }

    void EnterSprayableSurface(int cachedSurfaceViewID)
    {
        // Resolves the surface by its PhotonView ID, so each client caches its own local instance
        // of the same surface.
        SprayableSurface cachedSurface = PhotonView.Find(cachedSurfaceViewID).gameObject.GetComponent<SprayableSurface>();
        cachedSprayableSurface = cachedSurface;
        isCollidingWithSprayableSurface = true;
    }

    void ParseTriggerExitObj(Collider other)
    {
        if (other.gameObject.IsTaggedAs("SprayableSurface"))
        {
            SprayableSurface surface = other.GetComponent<SprayableSurface>();

            // Exit is broadcast only while the bottle is held and leaving the cached surface, so
            // other surfaces the trigger brushes past leave the cache unchanged.
            if (grabComponent.IsHeld() && surface == cachedSprayableSurface)
            {
                ExitSprayableSurfaceNetworked();
            }

        }
        if (other.gameObject.IsTaggedAs("IodinePrint"))
        {

        }
    }

    void ExitSprayableSurfaceNetworked()
    {
        photonView.SendTelegram("ExitSprayableSurface", RpcTarget.All);
    }

    void ExitSprayableSurface()
    {
        isCollidingWithSprayableSurface = false;
        cachedSprayableSurface = null;
    }
    void SendRecieveSprayBufferedNetworked(int cachedSurfaceViewID) {
        // AllBuffered makes Photon replay this to clients that join later, so they apply the same
        // spray result.
        photonView.SendTelegram("SendRecieveSprayBuffered", RpcTarget.AllBuffered, cachedSurfaceViewID);
    }
    void SendRecieveSprayBuffered(int cachedSurfaceViewID)
    {
        SprayableSurface cachedSurface = PhotonView.Find(cachedSurfaceViewID).GetComponent<SprayableSurface>();
        cachedSprayableSurface = cachedSurface;
        // A surface with a desired liquid accepts only that liquid and plays feedback only if it
        // asks for it. Any other surface accepts every liquid and always plays feedback.
        if (cachedSprayableSurface.usesDesiredSprayLiquid)
        {
            if (cachedSprayableSurface.IsDesiredSprayLiquid(liquidType))
            {
                cachedSprayableSurface.RecieveSpray(liquidType);
                if(cachedSurface.playFeedbackAudioOnSpray)
                    correctFeedbackAudioSource.Play();
            }
        }
        else
        {
            cachedSprayableSurface.RecieveSpray(liquidType);
            correctFeedbackAudioSource.Play();
        }


    }

    void PlaySprayAudioWithRandomPitch()
    {
        float randomPitch = Random.Range(0.7f, 1.25f);
        sprayAudioSource.pitch = randomPitch;
        sprayAudioSource.Play();
    }



    public void LazyRegister()
    {
        Telegram.Register("SprayFixative", photonView, Spray);
        Telegram.Register<int>("SendRecieveSprayBuffered", photonView, SendRecieveSprayBuffered);
        Telegram.Register<int>("EnterSprayableSurface", photonView, EnterSprayableSurface);
        Telegram.Register("ExitSprayableSurface", photonView, ExitSprayableSurface);
    }
}
