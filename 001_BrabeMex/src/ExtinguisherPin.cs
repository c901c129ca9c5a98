/*
 * Tracks an extinguisher's safety pin: grabbing the pin counts as pulling it, so it detaches,
 * plays a sound and raises OnPinPull. While the extinguisher is held and the pin is still in, the
 * pin material pulses between two colors. The extinguisher's grab and release calls start and stop
 * that pulse, and releasing the pin also stops it. Grabbing is switched on and off by setting
 * which hands may hold the pin.
 */
using Autohand;
using System.Collections;
using UnityEngine;

public class ExtinguisherPin : MonoBehaviour
{
    public delegate void OnPinPullDelegate();
    public OnPinPullDelegate OnPinPull;

    [SerializeField] private AudioSource pinPullAudio;

    bool isPinPulled = false;

    BoxCollider pinCollider;
    Grabbable grabComponent;

    [SerializeField] private Material pinMaterial;
    [SerializeField] private Color colorA = new Color32(161, 161, 161, 255);
    [SerializeField] private Color colorB = new Color32(0, 220, 255, 255);

    [SerializeField] private float lerpSpeed = 2f;

    private Coroutine flashingCoroutine;

    public bool IsPinPulled => isPinPulled;

    void Start()
    {
        pinCollider = GetComponent<BoxCollider>();
        grabComponent = GetComponent<Grabbable>();

        grabComponent.OnGrabEvent += OnGrab;
        grabComponent.OnReleaseEvent += OnRelease;
    }

    /// <summary>
    /// Runs on every grab of the pin, so the sound and OnPinPull fire on each grab, not only the
    /// first.
    /// </summary>
    void OnGrab(Hand hand, Grabbable grabbable)
    {
        transform.parent = null;
        isPinPulled = true;
        pinPullAudio.Play();
        OnPinPull?.Invoke();
    }

    void OnRelease(Hand hand, Grabbable grabbable)
    {
        transform.parent = null;

        // Stop the flashing
        OnExtinguisherReleased(grabbable);
    }

    public void EnableGrabbing()
    {
        // Fetches the Grabbable here in case this runs before Start has cached it.
        if (!grabComponent)
        {
            grabComponent = GetComponent<Grabbable>();
        }

        grabComponent.handType = HandType.both;
    }

    public void DisableGrabbing()
    {
        if (!grabComponent)
        {
            grabComponent = GetComponent<Grabbable>();
        }

        grabComponent.handType = HandType.none;
    }

    // Call this when the extinguisher is grabbed
    public void OnExtinguisherGrabbed()
    {
        // The null check keeps a second extinguisher grab from starting a parallel pulse.
        if (!isPinPulled && flashingCoroutine == null)
        {
            flashingCoroutine = StartCoroutine(FlashPinColor());
        }
    }

    // Call this when the extinguisher is released
    public void OnExtinguisherReleased(Grabbable extinguisherGrabbable)
    {
        if (flashingCoroutine != null)
        {
            StopCoroutine(flashingCoroutine);
            flashingCoroutine = null;
            pinMaterial.color = colorA; // Reset to colorA when released
        }
    }

    private IEnumerator FlashPinColor()
    {
        while (true)
        {
            // Flashing effect between colorA and colorB
            float t = Mathf.PingPong(Time.time * lerpSpeed, 1f);
            // PingPong makes t rise from 0 to 1 and fall back; with lerpSpeed 2 each half takes
            // 0.5 s, so one full color cycle takes 1 s.
            pinMaterial.color = Color.Lerp(colorA, colorB, t);

            yield return null;
        }
    }
}
