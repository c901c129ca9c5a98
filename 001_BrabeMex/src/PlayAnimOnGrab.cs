/*
 * Sets an Animator trigger when the object's Grabbable is grabbed, either on this client only or
 * on every client through the "PlayAnimOnGrab" telegram. The mode is fixed by the networked flag
 * when Start subscribes to the grab event.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using NaughtyAttributes;

public partial class PlayAnimOnGrab : MonoBehaviourPun, ILazyTelegram
{
    [Header("Animation")]
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private string triggerToSetInAnimator;

    [Header("Networking")]
    [SerializeField]
    private bool networked;

    /// <summary>
    /// Chooses RpcTarget.AllBuffered instead of All for the telegram; it has no effect when
    /// networked is off.
    /// </summary>
    [SerializeField]
    private bool buffered;

    Grabbable grabComponent;

    [Button("TestGrab")]
    void TestGrab()
    {
        if (networked)
        {
            // The networked handler ignores its hand arguments, so passing nulls is enough for the
            // test button.
            PlayAnimNetworked(null, null);
        }
        else
        {
            PlayAnim();
        }

    }

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        // networked is read once here, so changing it later does not switch the subscribed
        // handler.
        if (networked)
        {
            grabComponent.OnGrabEvent += PlayAnimNetworked;
        }
        else
        {
            grabComponent.OnGrabEvent += PlayAnimWrapper;
        }
    }

    void PlayAnimNetworked(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        if (buffered)
        {
            photonView.SendTelegram("PlayAnimOnGrab", RpcTarget.AllBuffered);
        }
        else
        {

            photonView.SendTelegram("PlayAnimOnGrab", RpcTarget.All);
        }
    }

    void PlayAnimWrapper(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        PlayAnim();
    }

    private void PlayAnim()
    {
        animator.SetTrigger(triggerToSetInAnimator);
    }


    public void LazyRegister()
    {
        // Each client that receives the telegram sets the trigger on its own Animator.
        Telegram.Register("PlayAnimOnGrab", photonView, PlayAnim);
    }
}
