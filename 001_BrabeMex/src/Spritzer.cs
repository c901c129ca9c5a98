/*
 * Networked spray bottle: a squeeze while held sends SprayNinhydrin to all clients, and each
 * animates the lid and plays particles and pitched audio. Entering or leaving a trigger on a
 * surface tagged SprayableSurface is broadcast so the clients share the cached target. When a
 * spray lands on a cached, unsprayed surface, the master alone sends a buffered telegram that
 * applies the liquid and feedback sound, so clients that join later replay it. LazyRegister binds
 * the four telegram names to their handlers.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;
using NaughtyAttributes;

public class Spritzer : MonoBehaviourPun, ILazyTelegram
{
    [Header("Audio")]
    [SerializeField]
    private AudioSource sprayAudioSource;

    [SerializeField]
    private AudioSource correctFeedbackAudioSource;

    [SerializeField]
    private ParticleSystem sprayParticleSystem;

    [SerializeField]
    private TriggerDelegateObject trigger;

    [Header("LiquidType")]
    [SerializeField]
    private SpritzerLiquidType liquidType;

    [Header("Fluid In Bottle")]
    [SerializeField]
    private bool usesRandomFluidYScaleOnStart;

    [SerializeField, ShowIf("usesRandomFluidYScaleOnStart")]
    private float minYFluidScale = 0.37f;

    [SerializeField, ShowIf("usesRandomFluidYScaleOnStart")]
    private float maxYFluidScale = 1.33f;

    [SerializeField, ShowIf("usesRandomFluidYScaleOnStart")]
    private Transform fluidTransform;

    [SerializeField]
    private GameObject lid;

    [SerializeField]
    private Transform lidDestination;
    private Vector3 lidDestinationVector;

    private bool isCollidingWithSprayableSurface;

    private SprayableSurface cachedSprayableSurface;
    private Grabbable grabComponent;
    private Vector3 lidStartingPos;

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;
        grabComponent.OnReleaseEvent += OnRelease;

        trigger.OnTriggerEnterEvent += ParseTriggerEnterObj;
        trigger.OnTriggerExitEvent += ParseTriggerExitObj;

        // The lid's resting local position is recorded so the spray tween can return it.
        lidStartingPos = lid.transform.localPosition;

        if (usesRandomFluidYScaleOnStart)
        {
            // Float Random.Range can return either bound, so with the defaults the fluid's y scale
            // lands between 0.37 and 1.33; x and z are kept.
            fluidTransform.localScale = new Vector3(fluidTransform.localScale.x, Random.Range(minYFluidScale, maxYFluidScale), fluidTransform.localScale.z);
        }
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // The squeeze handler is attached only while the bottle is held, so squeezes send nothing
        // after release.
        grabComponent.OnSqueezeEvent += OnSqueeze;
    }

    private void OnRelease(Hand hand, Grabbable grabbable)
    {
        grabComponent.OnSqueezeEvent -= OnSqueeze;
    }

    private void OnSqueeze(Hand hand, Grabbable grabbable)
    {
        photonView.SendTelegram("SprayNinhydrin", RpcTarget.All);
    }

    private void Spray()
    {
        // The lid moves to lidDestination in 0.1 s and, from 0.15 s, eases back to its start over
        // 0.2 s, ending about 0.35 s after the spray.
        LeanTween.moveLocal(lid, lidDestination.localPosition, 0.1f);
        sprayParticleSystem.Play();
        PlaySprayAudioWithRandomPitch();

        LeanTween.delayedCall(0.15f, () =>
        {
            LeanTween.moveLocal(lid, lidStartingPos, 0.2f).setEase(LeanTweenType.easeOutExpo);
        });

        // Every client runs Spray, so the master alone sends the buffered result rather than one
        // copy per client.
        if (isCollidingWithSprayableSurface && cachedSprayableSurface != null && !cachedSprayableSurface.hasBeenSprayed)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                SendRecieveSprayBufferedNetworked(cachedSprayableSurface.gameObject.GetPhotonView().ViewID);
            }
        }
    }

    private void ParseTriggerEnterObj(Collider other)
    {
        if (other.gameObject.IsTaggedAs("SprayableSurface"))
        {
            var surface = other.GetComponent<SprayableSurface>();
            // Surfaces already sprayed are not announced as targets.
            if (!surface.hasBeenSprayed)
            {
                EnterSprayableSurfaceNetworked(surface.gameObject.GetPhotonView().ViewID);
            }
        }
    }

    private void EnterSprayableSurfaceNetworked(int cachedSurfaceViewID)
    {
        photonView.SendTelegram("EnterSprayableSurface", RpcTarget.All, cachedSurfaceViewID);
    }

    private void EnterSprayableSurface(int cachedSurfaceViewID)
    {
        // Surfaces travel as PhotonView IDs and are looked up again on each receiver.
        var cachedSurface = PhotonView.Find(cachedSurfaceViewID).gameObject.GetComponent<SprayableSurface>();
        cachedSprayableSurface = cachedSurface;
        isCollidingWithSprayableSurface = true;
    }

    private void ParseTriggerExitObj(Collider other)
    {
        if (other.gameObject.IsTaggedAs("SprayableSurface"))
        {
            var surface = other.GetComponent<SprayableSurface>();
            // An exit is sent only for the cached surface, so leaving a
            // different surface keeps the current target.
            if (surface == cachedSprayableSurface)
            {
                ExitSprayableSurfaceNetworked();
            }
        }
    }

    private void ExitSprayableSurfaceNetworked()
    {
        photonView.SendTelegram("ExitSprayableSurface", RpcTarget.All);
    }

    private void ExitSprayableSurface()
    {
        isCollidingWithSprayableSurface = false;
        cachedSprayableSurface = null;
    }

    private void SendRecieveSprayBufferedNetworked(int cachedSurfaceViewID)
    {
        // AllBuffered keeps the message on the server so players who join later run it too and see
        // the surface sprayed.
        photonView.SendTelegram("SendRecieveSprayBuffered", RpcTarget.AllBuffered, cachedSurfaceViewID);
    }

    private void SendRecieveSprayBuffered(int cachedSurfaceViewID)
    {
        var surface = PhotonView.Find(cachedSurfaceViewID).GetComponent<SprayableSurface>();
        // The buffered receive also sets cachedSprayableSurface, so a late joiner's cache points
        // at the last buffered surface.
        cachedSprayableSurface = surface;

        // Surfaces with a desired liquid accept only that liquidType and play feedback only when
        // playFeedbackAudioOnSpray is set; others take any liquid and always play feedback.
        if (cachedSprayableSurface.usesDesiredSprayLiquid)
        {
            if (cachedSprayableSurface.IsDesiredSprayLiquid(liquidType))
            {
                cachedSprayableSurface.RecieveSpray(liquidType);

                if (surface.playFeedbackAudioOnSpray)
                {
                    correctFeedbackAudioSource.Play();
                }
            }
        }
        else
        {
            cachedSprayableSurface.RecieveSpray(liquidType);
            correctFeedbackAudioSource.Play();
        }
    }

    private void PlaySprayAudioWithRandomPitch()
    {
        // Float Random.Range gives a pitch from 0.7 to 1.25, so repeated sprays do not sound
        // identical.
        float randomPitch = Random.Range(0.7f, 1.25f);
        sprayAudioSource.pitch = randomPitch;
        sprayAudioSource.Play();
    }

    public void LazyRegister()
    {
        Telegram.Register("SprayNinhydrin", photonView, Spray);
        Telegram.Register<int>("SendRecieveSprayBuffered", photonView, SendRecieveSprayBuffered);
        Telegram.Register<int>("EnterSprayableSurface", photonView, EnterSprayableSurface);
        Telegram.Register("ExitSprayableSurface", photonView, ExitSprayableSurface);
    }
}
