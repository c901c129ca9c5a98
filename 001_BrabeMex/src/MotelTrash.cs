/*
 * Opens a trash can lid when it is grabbed, in step on every client. A grab sends the "GrabLid"
 * telegram to all clients, and each one then runs OnGrabLid. That forces the hands off, stops the
 * lid from being grabbed again, plays the open sound and USB particles, and tweens the lid open.
 * The particles stop the first time the USB is grabbed.
 */
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public partial class MotelTrash : MonoBehaviourPun, ILazyTelegram
{
    Grabbable grabComponent;

    [SerializeField]
    AudioSource trashcanOpenAudiosource;

    [SerializeField]
    private ParticleSystem usbParticleSystem;

    [SerializeField]
    private Grabbable usbGrabbable;

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrabLidWrapper;
    }

    [Button("Test Lid Open")]
    void TestLid()
    {
        PlayLidLeanTween();
    }

    void OnGrabLidWrapper(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        OnGrabLidNetworked();
    }

    void OnGrabLidNetworked()
    {
        // RpcTarget.All includes the sender, so the grabbing client opens the lid through the same
        // telegram as everyone else.
        photonView.SendTelegram("GrabLid", RpcTarget.All);
    }

    void OnGrabLid()
    {

        grabComponent.ForceHandsRelease();
        // Setting handType to none and removing the grab handler keeps later grabs from sending
        // the telegram again.
        grabComponent.handType = HandType.none;
        grabComponent.OnGrabEvent -= OnGrabLidWrapper;


        trashcanOpenAudiosource.Play();
        usbParticleSystem.Play();
        // StopUSBParticle unsubscribes itself, so only the first USB grab stops the particles.
        usbGrabbable.OnGrabEvent += StopUSBParticle;
        PlayLidLeanTween();

    }

    void StopUSBParticle(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        usbParticleSystem.Stop();
        usbGrabbable.OnGrabEvent -= StopUSBParticle;

    }


    private void PlayLidLeanTween()
    {
            // Turns the lid -85 degrees about its local X axis over one second.
            LeanTween.rotateAroundLocal(gameObject, Vector3.right, -85, 1f);
    }

    public void LazyRegister()
    {
        Telegram.Register("GrabLid", photonView, OnGrabLid);
    }
}
