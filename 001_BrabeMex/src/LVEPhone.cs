/*
 * Turns the desk phone's network on once a single cable joins the phone port to the wall jack and
 * the jack has been marked fixed. Each socket has an overlap checker whose ObjectEntered event
 * triggers a re-check of both sockets. That check requires each socket to hold an RJ45 connector,
 * with both sharing the same optionalWireParent. TryEnableNetwork then shows and fades the network
 * UI, writes a lab-report line, completes objective 2 and plays the startup sound.
 */
using UnityEngine;
using UnityEngine.Events;
using VXR;

public class LVEPhone : MonoBehaviour
{
    [Header("Network State")]
    [HideInInspector]
    public bool isWalljackFixed;
    [SerializeField]
    private TaggedOverlapChecker myOverlapChecker;
    [SerializeField]
    private TaggedOverlapChecker wallJackOverlapChecker;

    [Header("UI")]
    [SerializeField]
    private GameObject networkUI;
    [SerializeField]
    private CanvasGroup networkUICanvasGroup;

    [SerializeField]
    private float fadeDuration = 0.35f;

    [Header("Audio")]
    [SerializeField]
    private AudioSource audioSource;

    public bool IsWalljackFixed
    {
        get => isWalljackFixed;
        set => isWalljackFixed = value;
    }


    private void Awake()
    {
        if (myOverlapChecker)
        {
            myOverlapChecker.ObjectEntered += OnMyOverlapCheckerEnter;
        }

        if (wallJackOverlapChecker)
        {
            wallJackOverlapChecker.ObjectEntered += OnWalljackOverlapCheckerEnter;
        }
    }

    private void OnDestroy()
    {
        if (myOverlapChecker)
        {
            myOverlapChecker.ObjectEntered -= OnMyOverlapCheckerEnter;
        }

        if (wallJackOverlapChecker)
        {
            wallJackOverlapChecker.ObjectEntered -= OnWalljackOverlapCheckerEnter;
        }
    }

    private void OnMyOverlapCheckerEnter(GameObject incomingObject)
    {
        // The entering object is ignored; the check reads each checker's PlacedObject, so the
        // order in which the two ends are plugged in does not matter.
        TryEnableNetworkIfMatchingCableConnected();
    }

    private void OnWalljackOverlapCheckerEnter(GameObject incomingObject)
    {
        TryEnableNetworkIfMatchingCableConnected();
    }

    private void TryEnableNetworkIfMatchingCableConnected()
    {
        if (!myOverlapChecker || !wallJackOverlapChecker)
        {
            return;
        }

        RJ45Connector phoneConnector = GetPlacedRJ45Connector(myOverlapChecker);
        RJ45Connector wallJackConnector = GetPlacedRJ45Connector(wallJackOverlapChecker);

        if (!phoneConnector || !wallJackConnector)
        {
            return;
        }

        // Both connectors must belong to a wire, and to the same one, so two separate cables in
        // the two sockets do not count.
        if (!phoneConnector.optionalWireParent || !wallJackConnector.optionalWireParent)
        {
            return;
        }

        if (phoneConnector.optionalWireParent != wallJackConnector.optionalWireParent)
        {
            return;
        }

        TryEnableNetwork();
    }

    /// <summary>
    /// Returns null when the checker is missing or empty, or when its placed object has no
    /// RJ45Connector.
    /// </summary>
    private RJ45Connector GetPlacedRJ45Connector(TaggedOverlapChecker checker)
    {
        if (!checker || !checker.PlacedObject)
        {
            return null;
        }

        return checker.PlacedObject.GetComponent<RJ45Connector>();
    }

    /// <summary>
    /// Public, so a direct call skips the cable check but still needs the fixed flag.
    /// </summary>
    public void TryEnableNetwork()
    {
        if (!isWalljackFixed)
        {
            return;
        }

        if (networkUI)
        {
            networkUI.SetActive(true);
        }

        if (networkUICanvasGroup)
        {
            // Cancels any fade still running on this object, so a repeated call restarts cleanly
            // at full opacity.
            LeanTween.cancel(gameObject);
            networkUICanvasGroup.alpha = 1f;

            // Tweens alpha from 1 to 0 over fadeDuration (0.35 s by default); the UI fades out
            // while staying active.
            LeanTween.value(
                    gameObject,
                    SetNetworkUIAlpha,
                    networkUICanvasGroup.alpha,
                    0f,
                    fadeDuration)
                ;
        }
        
        // Every call that gets past the flag check adds another report line and calls
        // CompleteObjective(2) again.
        LabReport.Instance.AddWithTimeStamp("Student fixed the desk phone.");
        VXRLModuleCompletion.CompleteObjective(2);

        PlayStartupSound();
    }
    
    private void SetNetworkUIAlpha(float alpha)
    {
        if (networkUICanvasGroup)
        {
            networkUICanvasGroup.alpha = alpha;
        }
    }
    
    private void PlayStartupSound()
    {
        if (!audioSource)
        {
            return;
        }

        audioSource.Play();
    }
}
