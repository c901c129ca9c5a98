/*
 * Turns a squeeze on a grabbed bottle into a trigger press: the handle rotates in, then the spray
 * fires (event, sound, particles), then the handle rotates back and OnSprayEnd fires. The two
 * tweens run one after the other through their completion callbacks.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class SprayBottle : MonoBehaviour
{
    [HideInInspector]
    public Grabbable grabbable;

    [Header("Handle")]
    [SerializeField]
    private Vector3 handleEndRotationVector = new Vector3(50, 0, 0);
    [SerializeField]
    private float handleAnimTime = 1.0f;
    [SerializeField]
    private GameObject handle;
    [SerializeField]
    private LeanTweenType handleAnimStartTweenType;
    [SerializeField]
    private LeanTweenType handleAnimEndTweenType;
    [SerializeField]
    private AudioSource spraySound;
    [SerializeField]
    private ParticleSystem sprayParticle;

    public UnityEvent OnSprayStart;
    public UnityEvent OnSprayEnd;

    /// <summary>
    /// Gates only squeezes from a hand. The inspector button starts the press regardless.
    /// </summary>
    public bool canSpray = true;

    private Vector3 handleRestingLocalRotation;

    void Awake()
    {
        // A Grabbable component is required on the same object, or adding the listener throws.
        grabbable = GetComponent<Grabbable>();
        grabbable.onSqueeze.AddListener(OnSqueeze);
        // The resting rotation is captured once, here, so the return tween goes back to the pose
        // the handle had at load.
        handleRestingLocalRotation = handle.transform.localRotation.eulerAngles;
    }

    private void OnSqueeze(Hand hand, Grabbable grabbable)
    {
        if (canSpray)
            HandleAnimStart();
    }

    [Button]
    private void HandleAnimStart()
    {
        LeanTween.rotateLocal(handle, handleEndRotationVector, handleAnimTime)
            .setEase(handleAnimStartTweenType)
            .setOnComplete(HandleAnimEnd);
    }

    private void HandleAnimEnd()
    {
        // The spray starts only once the press tween completes, so it lags the squeeze by
        // handleAnimTime.
        OnSprayStart?.Invoke();
        spraySound.Play();
        sprayParticle.Play();
        LeanTween.rotateLocal(handle, handleRestingLocalRotation, handleAnimTime)
            .setEase(handleAnimEndTweenType)
            .setOnComplete(() => OnSprayEnd?.Invoke());
    }
}
