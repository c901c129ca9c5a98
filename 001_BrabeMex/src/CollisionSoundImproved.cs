/*
 * Plays an impact sound when a collision passes the first enabled filter among IsTaggedAs, Unity
 * tag and layer mask. Volume and pitch come from the relative collision speed through two curves,
 * optionally scaled by the object's renderer bounds, and the sound goes either to this object's
 * AudioSource or to the shared AudioSourcePoolImproved. After each sound a coroutine clears
 * canPlaySound for soundRepeatDelay seconds, which blocks every collision in between.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using BrabeMex;
using BrabeMex.Audio;
using BrabeMex.Misc;

public class CollisionSoundImproved:MonoBehaviour
{
    [SerializeField] private bool requiresRigidbody = false;
    
    // TAGS & LAYERS
    //------------------------------------------------
    [Header("Accepted Tags/Layers")]
    [SerializeField] private bool usesIsTaggedAs = false;
    [Tooltip("The 'Is Tagges as' tags that cause the sound to play"),ShowIf("usesIsTaggedAs"), SerializeField]private string acceptedTag;
    
    [SerializeField] private bool usesGameObjectTag = false;
    [Tooltip("The gameobject tags that cause the sound to play"),ShowIf("usesGameObjectTag"),SerializeField] private string acceptedGameobjectTag;
    
    [SerializeField] private bool usesLayers = false;
    [Tooltip("The layers that cause the sound to play")][SerializeField,ShowIf("usesLayers")] private LayerMask acceptedLayers;
    
    //------------------------------------------------
    
    public bool useSourcePool;
    [Tooltip("Source to play sound from"), HideIf("useSourcePool")]public AudioSource source;
    [Tooltip("Source to play sound from"), HideIf("useMultipleClips")]public AudioClip clip;
    public bool useMultipleClips = false;
    [ShowIf("useMultipleClips")] public AudioClip[] clips;
    [Space]
    [Tooltip("Source to play sound from")]public AnimationCurve velocityVolumeCurve = AnimationCurve.Linear(0,0,1,1);
    public AnimationCurve velocityPitchCurve = AnimationCurve.Linear(0,0,1,1);
    public bool useRandomPitch;
    [ShowIf("useRandomPitch"),Tooltip("Source to play sound from")] public float pitchOffset = 0.25f;
    public bool pitchWithVelocity;
    public float volumeAmp = 0.8f, velocityAmp = 0.5f;
    public float soundRepeatDelay = 0.2f;
    
    
    //ADJUST USING BOUNDING BOX
    //--------------------------------------
    [SerializeField]private bool adjustUsingBoundingBox=false;
    /// <summary>
    /// Length of the combined renderer bounds' size vector; it stays 0 unless
    /// adjustUsingBoundingBox is set.
    /// </summary>
    private float boundingBoxMagnitude = 0;
    //--------------------------------------
    
    Rigidbody body;

    private bool canPlaySound = true;
    private Coroutine playSoundRoutine;

    private void Awake()
    {
        if (adjustUsingBoundingBox)
        {
            // Needs at least one renderer in the hierarchy, or indexing the first one throws. A
            // combined size of (1, 2, 2) gives a magnitude of 3.
            var renderers = GetComponentsInChildren<Renderer>();
            var agg = renderers[0].bounds;
            foreach (var r in renderers)
            {
                agg = agg.GrowBounds(r.bounds);
            }

            boundingBoxMagnitude = agg.size.magnitude;
        }
    }

    void Start()
    {
        body = GetComponent<Rigidbody>();
    }

    void OnDisable()
    {
        if(playSoundRoutine != null)
            StopCoroutine(playSoundRoutine);
    }
    private void OnCollisionEnter(Collision collision)
    {
        // The body is looked up in Start. When requiresRigidbody is set, this object gets no sound
        // without a Rigidbody.
        if (requiresRigidbody && body == null)
        {
            return;
        }
        // With the pool enabled the source checks are skipped here, but the cooldown still
        // applies.
        if(canPlaySound && (source != null && source.enabled || useSourcePool))
        {
            // Filters are tried in order, and only the first match plays. The tag filter is a
            // substring test, so an accepted string of "Player,Enemy" matches a collider tagged
            // Enemy; the layer filter tests the collider's bit in the mask, so layer 8 needs bit
            // 256.
            if(usesIsTaggedAs && collision.gameObject.IsTaggedAs(acceptedTag))
            {
                PlaySoundIfAllowed(collision);
            }
            else if(usesGameObjectTag && acceptedGameobjectTag.Contains(collision.gameObject.tag))
            {
                PlaySoundIfAllowed(collision);
            }
            else if(usesLayers && (acceptedLayers & (1 << collision.gameObject.layer)) != 0)
            {
                PlaySoundIfAllowed(collision);
            }
        }
    }

    private void PlaySoundIfAllowed(Collision collision)
    {
        // Volume reads its curve at speed times velocityAmp, but pitch reads its curve at the raw
        // speed. With the default linear curves, speed 0.4 and velocityAmp 0.5 give volume 0.2 ×
        // 0.8 = 0.16 and pitch 0.4, so the sound plays; at speed 0.1 the volume is 0.04 and the
        // sound is dropped.
        var velocity = collision.relativeVelocity.magnitude * velocityAmp;
        float pitch = velocityPitchCurve.Evaluate(collision.relativeVelocity.magnitude);
        // A larger bounding box lowers the pitch and raises the volume by the same factor.
        if (adjustUsingBoundingBox)
        {
            pitch /= (boundingBoxMagnitude);
        }
        var data = new AudioSourcePoolImproved.AudioData();
        float volume = velocityVolumeCurve.Evaluate(velocity) * volumeAmp;
        if (adjustUsingBoundingBox)
        {
            volume *= boundingBoxMagnitude;
        }
        if (volume < 0.075f)
        {
            return;
        }

        if (pitch < 0.075f)
        {
            return;
        }
        if (useMultipleClips)
        {
            if (clips.Length == 0)
            {
                return;
            }

            // The random pick is written into clip and stays there after this call.
            clip = clips[Random.Range(0, clips.Length)];
        }
        if(clip == null)
        {
            return;
        }
        
        if (useSourcePool)
        {
            data.clip = clip;
            data.volume = volume;
            data.pitch = pitch;
            data.position = transform.position;
            // Pooled sounds are fully 3D at this object's current position, with a maximum
            // distance of 15.
            data.spatialBlend = 1;
            data.maxDistance = 15;
            AudioSourcePoolImproved.Instance.RequestPlaySound(data);
        }
        else
        {
            if (source == null)
            {
                Debug.LogError("No audioSource");
                return;
            }
            // PlayOneShot uses the pitch and volume set on the source here.
            source.pitch = pitch;
            source.volume = volume;
            source.PlayOneShot(clip);
        }
        // The cooldown starts only after a sound was actually sent; every early return above
        // leaves canPlaySound untouched. Restarting stops any running buffer, so only one wait is
        // active at a time.
        if(playSoundRoutine != null)
            StopCoroutine(playSoundRoutine);
        playSoundRoutine = StartCoroutine(SoundPlayBuffer());
    }

    private IEnumerator SoundPlayBuffer()
    {
        canPlaySound = false;
        yield return new WaitForSeconds(soundRepeatDelay);
        canPlaySound = true;
        playSoundRoutine = null;
    }
    private IEnumerator SoundPlayBuffer(float time)
    {
        canPlaySound = false;
        yield return new WaitForSeconds(time);
        canPlaySound = true;
        playSoundRoutine = null;
    }
}
