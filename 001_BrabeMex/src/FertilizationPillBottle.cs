/*
 * Opens a pill bottle the first time it is grabbed. The lid twists half a turn, then pops off as a
 * loose, grabbable physics object, and the hidden pill is shown and eaten at once, which starts
 * the teleport. ActivateArrow shows the arrow prompt and a grab hides it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using NaughtyAttributes;

public class FertilizationPillBottle : MonoBehaviour
{
    [Header("Lid")]
    [SerializeField] private GameObject lid;
    [SerializeField] private Vector3 rotateAxis;
    [SerializeField] private LeanTweenType tweenType;
    [SerializeField] private FertilizationPill pill;
    [SerializeField] private GameObject bobArrow;

    [Header("Audio")]
    [SerializeField] private AudioSource lidAudioSource;
    [SerializeField] private AudioClip lidTwistAudioClip;
    [SerializeField] private AudioClip lidPopAudioClip;

    private Autohand.Grabbable grabComponent;
    private bool hasBeenGrabbed;

    [Button("LidTest")]
    private void Test()
    {
        RemoveLid();
    }

    void Start()
    {
        grabComponent = GetComponent<Autohand.Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;

        pill.gameObject.SetActive(false);
    }

    public void ActivateArrow()
    {
        bobArrow.SetActive(true);
    }

    private void OnGrab(Autohand.Hand hand, Autohand.Grabbable grab)
    {
        bobArrow.SetActive(false);
        RemoveLid();
    }

    void RemoveLid()
    {
        // Only the first grab or test call runs the lid sequence; later grabs do nothing.
        if (hasBeenGrabbed == false)
        {
            hasBeenGrabbed = true;

            lidAudioSource.PlayOneShot(lidTwistAudioClip);
            LeanTween.rotateAroundLocal(lid, rotateAxis, 180, 1).setEase(tweenType);
            // The one-second delay matches the one-second rotation, so AfterSpin runs as the twist
            // ends.
            LeanTween.delayedCall(1, () => AfterSpin());
        }
    }

    private void AfterSpin()
    {
        // Unparenting first lets the new Rigidbody move the lid independently of the bottle.
        lid.transform.parent = null;
        Rigidbody lidRigidbody = lid.AddComponent<Rigidbody>();

        Autohand.Grabbable lidGrabbable = lid.AddComponent<Autohand.Grabbable>();
        lidGrabbable.body = lidRigidbody;

        lidAudioSource.PlayOneShot(lidPopAudioClip);
        lidRigidbody.AddForce(new Vector3(.05f, .2f, 0), ForceMode.Impulse);
        lidRigidbody.AddTorque(new Vector3(.05f, .1f, 0), ForceMode.Impulse);
        pill.gameObject.SetActive(true);

        pill.EatPill();
    }

    /// <summary>
    /// Adds a Rigidbody, spins the lid with torque, then after five seconds throws it with an
    /// impulse.
    /// </summary>
    IEnumerator RemoveLidCoroutine()
    {
        Rigidbody lidRigidbody = lid.AddComponent<Rigidbody>();
        lidRigidbody.AddTorque(Vector3.up * 10, ForceMode.Acceleration);

        yield return new WaitForSeconds(5);

        lidRigidbody.AddForce(new Vector3(.5f, 1, 0), ForceMode.Impulse);
    }
}
