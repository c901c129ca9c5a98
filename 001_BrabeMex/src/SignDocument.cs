/*
 * Turns gestures with the contract into two events. If the owning client holds it against an
 * object tagged CounterOffer, the grip is released and OnCounterOffer is raised. If a locally
 * owned object tagged Pen touches the pen trigger, the local player's nickname is written as the
 * signature and OnSignDocument is raised.
 */
using Autohand;
using BrabeMex.Misc;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SignDocument : MonoBehaviourPun
{
    [SerializeField] private TextMeshProUGUI signatureToShow;
    [SerializeField] AudioSource signatureSound;
    [SerializeField] private TriggerDelegateObject penTrigger;
    [SerializeField] Grabbable grabbable;
    public delegate void SignDocumentDelegate();
    public SignDocumentDelegate OnSignDocument;
    public SignDocumentDelegate OnCounterOffer;

    void Start()
    {
        penTrigger.OnTriggerEnterEvent += OnPenTriggerEnter;
        grabbable = GetComponent<Grabbable>();
    }

    void OnTriggerEnter(Collider other)
    {
        // Only the owner reacts, and only while the contract is held, so the first holding hand
        // gets the haptic pulse before the grip is forced open.
        if(photonView.IsMine && other.gameObject.IsTaggedAs("CounterOffer"))
        {
            if(grabbable.IsHeld())
            {
                grabbable.GetHeldBy()[0].PlayHapticVibration(0.50f, 0.50f);
                grabbable.ForceHandsRelease();
                CounterOffer();

            }
        }
    }

    private void CounterOffer()
    {
            OnCounterOffer?.Invoke();
    }

    void OnPenTriggerEnter(Collider other)
    {
        if(other.gameObject.IsTaggedAs("Pen"))
        {
            GameObject _otherParent = other.transform.parent.gameObject;
            // The pen's collider is a child, so ownership is checked on its parent's photon view.
            // Each client signs only with a pen it owns.
            if (_otherParent.GetPhotonView().IsMine)
            {
                if (_otherParent.GetComponent<Rigidbody>() && _otherParent.GetComponent<Rigidbody>().GetComponent<Grabbable>().IsHeld())
                {
                    _otherParent.GetComponent<Rigidbody>().GetComponent<Grabbable>().GetHeldBy()[0].PlayHapticVibration(0.50f, 0.50f);
                }
                SignWithPen(PhotonNetwork.LocalPlayer.NickName);
            }
        }        
    }

    void SignWithPen(string incomingNickname)
    {
        signatureToShow.text = incomingNickname;
        signatureToShow.color = Color.black;
        OnSignDocument?.Invoke();
        signatureSound.Play();
    }
    



}
