/*
 * Holds a lid on a test tube with a ConfigurableJoint, lets it be pulled off while held, and
 * rebuilds the joint when ResetJoint is called. Grabbing the lid sets the joint's breakForce to
 * lidJointStrength and starts a per-frame check. Unity removes a joint that breaks, so Update
 * treats a missing joint as the lid coming off: it plays the open sound and clears isLidAttached.
 * Grabbing or releasing the tube passes control of the lid through the network controller, and
 * releasing the tube also sends a telegram that unparents the lid on every client.
 */
using Autohand;
using UnityEngine;
using Photon.Pun;
using TelegramSystem;

public class TestTubeLid : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private float lidJointStrength = 2000f;
    [SerializeField] private AudioSource lidOpenAudioSource;
    [SerializeField] private AudioSource lidCloseAudioSource;

    [SerializeField] private Grabbable testTubeParentGrabbable;
    [SerializeField] private GrabbableNetworkController grabbableNetworkController;


    /// <summary>
    /// The joint's breakForce as read in Start; OnLidRelease restores it so the lid only needs
    /// lidJointStrength while it is held.
    /// </summary>
    private float initialLidJointStrength;
    
    private Rigidbody rb;
    private Grabbable grabComponent;
    private ConfigurableJoint lidJoint;
    private ConfigurableJoint lidJointCopy;

    private bool isListeningForJointBreak = false;
    private bool isJointBroken = false;

    public bool isLidAttached
    {
        get;
        set;
    }

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        lidJoint = GetComponent<ConfigurableJoint>();
        rb = GetComponent<Rigidbody>();

        grabComponent.onGrab.AddListener(OnLidGrab);
        grabComponent.onRelease.AddListener(OnLidRelease);

        grabbableNetworkController = GetComponent<GrabbableNetworkController>();

        testTubeParentGrabbable.onRelease.AddListener(OnParentRelease);
        testTubeParentGrabbable.onGrab.AddListener(OnParentGrab);

        initialLidJointStrength = lidJoint.breakForce;
        lidJointCopy = lidJoint;

        
        // Once unparented, the lid's transform no longer follows the tube's, so only the joint
        // keeps the two together.
        transform.parent = null;
        
        isLidAttached = true;
    }
    
    void Update()
    {
        if (isListeningForJointBreak && isLidAttached)
        {
            // GetComponent returns null once the joint has broken; while it still exists, the
            // check waits for the next frame.
            if(GetComponent<ConfigurableJoint>())
            {
                return;
            }

            lidOpenAudioSource.Play();
            isLidAttached = false;
            isListeningForJointBreak = false;
        }
    }

    private void OnLidGrab(Hand hand, Grabbable grabbable)
    {
        isListeningForJointBreak = true;
        
        // The joint found here may be one built by ResetJoint rather than the lidJoint found in
        // Start.
        if(GetComponent<ConfigurableJoint>())
        {
            GetComponent<ConfigurableJoint>().breakForce = lidJointStrength;
        }
    }

    private void OnLidRelease(Hand hand, Grabbable grabbable)
    {
        isListeningForJointBreak = false;

        if (GetComponent<ConfigurableJoint>())
        {
            GetComponent<ConfigurableJoint>().breakForce = initialLidJointStrength;
        }
    }

    private void OnParentRelease(Hand hand, Grabbable grabbable) // When user releases parent object (Test-Tube)
    {
        // The lid's network control follows the tube, so releasing the tube also releases the lid.
        grabbableNetworkController.ReleaseObject(hand, grabComponent);
        SetLidParentNullNetworked();
    }

    private void OnParentGrab(Hand hand, Grabbable grabbable)
    {
        grabbableNetworkController.ControlObject(hand, grabComponent);
    }
    
    public void ResetJoint()
    {
        // Nothing happens while a joint exists or the lid is held. The new joint locks all six
        // axes to the tube's rigidbody, and its breakForce keeps Unity's default (infinity) until
        // the next grab sets it.
        if (!GetComponent<ConfigurableJoint>() && !grabComponent.IsHeld())
        {
            PlayLidCloseAudio();
            ConfigurableJoint newJoint = gameObject.AddComponent<ConfigurableJoint>();
            
            newJoint.xMotion = ConfigurableJointMotion.Locked;
            newJoint.yMotion = ConfigurableJointMotion.Locked;
            newJoint.zMotion = ConfigurableJointMotion.Locked;
            newJoint.angularXMotion = ConfigurableJointMotion.Locked;
            newJoint.angularYMotion = ConfigurableJointMotion.Locked;
            newJoint.angularZMotion = ConfigurableJointMotion.Locked;

            newJoint.connectedBody = testTubeParentGrabbable.GetComponent<Rigidbody>();
            
            isLidAttached = true;
        }
    }

    private void PlayLidCloseAudio()
    {
        lidCloseAudioSource.Play();

    }

    public void PlayLidOpenAudio()
    {

    }
    
    private void SetLidParentNullNetworked()
    {
        photonView.SendTelegram("SetTestTubeLidParentNull", RpcTarget.All);

    }
    
    private void SetLidParentNull()
    {
        transform.parent = null;
    }

    public void LazyRegister()
    {
        // The name must match the string in SetLidParentNullNetworked.
        Telegram.Register("SetTestTubeLidParentNull", photonView, new System.Action(SetLidParentNull));
    }
}
