/*
 * Animates a grabbable pair of scissor blades when squeezed and lets a snip collider cut prepared
 * paper pieces. A squeeze turns the blades to ±23 degrees local yaw over snipTime, then back to
 * zero over another snipTime. Halfway through the closing half, the collider is enabled and the
 * sound plays. At the end, the collider is disabled and isSnipping is cleared, so only one snip
 * runs at a time.
 */
using UnityEngine;
using BrabeMex.Misc;
using Autohand;
using NaughtyAttributes;

public class BelveTraScissors : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private GameObject leftScissor;
    [SerializeField] private GameObject rightScissor;
    [SerializeField] private BoxCollider snipCollider;

    [Header("LeanTween")]
    [SerializeField] private LeanTweenType easeType;

    [Header("Audio")]
    [SerializeField] private AudioSource snipAudioSource;

    public bool isSnipping { get; private set; }
    /// <summary>
    /// Duration in seconds of each half of the animation. With 0.2, the blades close back at 0.2 s,
    /// the collider is live from 0.3 s, and the snip ends at 0.4 s.
    /// </summary>
    public float snipTime = 0f;

    private Grabbable grabComponent;

    private Vector3 leftScissorRotateVector = new Vector3(0f, 23f, 0f);
    private Vector3 rightScissorRotateVector = new Vector3(0f, -23f, 0f);

    [SerializeField] private TriggerDelegateObject snipTrigger;

    [Button("TestSnip")]
    void Snip()
    {
        SnipScissors(null, null);
    }

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();

        // Each squeeze of the held Grabbable starts a snip; SnipScissors matches the listener's
        // (Hand, Grabbable) signature.
        grabComponent.onSqueeze.AddListener(SnipScissors);

        snipCollider.enabled = false;

        snipTrigger.OnTriggerEnterEvent += OnSnipTriggerEnter;
    }

    private void SnipScissors(Hand hand, Grabbable grabbable)
    {
        // Squeezes that arrive during a snip in progress are ignored.
        if(!isSnipping)
        {
            isSnipping = true;

            LeanTween.rotateLocal(leftScissor, leftScissorRotateVector, snipTime).setEase(easeType);
            LeanTween.rotateLocal(rightScissor, rightScissorRotateVector, snipTime).setEase(easeType);

            LeanTween.delayedCall(snipTime, delegate () { BeginEndSnipAnim(); });
        }
    }

    private void BeginEndSnipAnim()
    {
        LeanTween.rotateLocal(leftScissor, Vector3.zero, snipTime).setEase(easeType);
        LeanTween.rotateLocal(rightScissor, Vector3.zero, snipTime).setEase(easeType);

        LeanTween.delayedCall(snipTime / 2f, delegate () { PlaySnip(); });
        LeanTween.delayedCall(snipTime, delegate () { EndSnip(); });
    }

    private void PlaySnip()
    {
        snipCollider.enabled = true;

        snipAudioSource.Play();
    }

    private void EndSnip()
    {
        snipCollider.enabled = false;
        isSnipping = false;
    }

    private void OnSnipTriggerEnter(Collider other)
    {
        if (isSnipping)
        {
            // Only pieces tagged PaperPlaceholderPiece whose IodinePaperPlaceholderPiece reports
            // isReady receive the snip.
            if (other.gameObject.IsTaggedAs("PaperPlaceholderPiece") && other.gameObject.GetComponent<IodinePaperPlaceholderPiece>().isReady)
            {
                other.GetComponent<IodinePaperPlaceholderPiece>().RecieveSnip();
            }
        }
    }
}
