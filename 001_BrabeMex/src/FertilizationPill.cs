/*
 * Makes a pill that is consumed once, either when it touches an object tagged with
 * correctTriggerName or when EatPill is called directly; it then hides, plays a swallow sound and
 * starts the teleport to the play location.
 */
using UnityEngine;
using BrabeMex.Misc;

public class FertilizationPill : MonoBehaviour
{
    [SerializeField] private TriggerDelegateObject thisTrigger;
    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private Collider pillCollider;
    [SerializeField] private string correctTriggerName = "PillTrigger";
    /// <summary>
    /// Guards EatPill so the trigger and the bottle can both call it without teleporting twice.
    /// </summary>
    private bool hasBeenConsumed = false;

    [SerializeField] private FertilizationLocationManager locationManager;

    [Header("Audio")]
    [SerializeField] private AudioSource swallowAudioSource;

    private Autohand.Grabbable grabbable;
    public Autohand.Grabbable Grabbable
    {
        get
        {
            // Looked up lazily on first access and cached.
            if (grabbable == null)
            {
                grabbable = GetComponent<Autohand.Grabbable>();
            }

            return grabbable;
        }
    }
    void Start()
    {
        thisTrigger.OnTriggerEnterEvent += OnPillTriggerEnter;
    }

    void OnPillTriggerEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs(correctTriggerName))
        {
            EatPill();
        }
    }

    public void EatPill()
    {
        if(!hasBeenConsumed)
        {
            hasBeenConsumed = true;
            meshRenderer.enabled = false;
            pillCollider.enabled = false;
            swallowAudioSource.Play();
            locationManager.TeleportToPlayLocation();
        }
    }
}
