/*
 * Runs an iron that is switched on with its physical button and then kept in an ironing state
 * until a progress bar fills. Grab and release events pass control of every nested networked
 * grabbable to the holding hand and cache that hand for haptics. The public StartSteam and
 * StopSteam set the ironing flag that Update reads each frame. From that flag Update emits steam
 * bursts, advances progress and raises SteamIronComplete once. Steam particles and sounds play
 * only when isSteamIron is set.
 */
using Autohand;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class ForensicsSteamIron : MonoBehaviour
{

    public delegate void SteamIronCompleteDelegate();
    public SteamIronCompleteDelegate SteamIronComplete;

    Grabbable grabComponent;

    [Header("SFX")]
    [SerializeField] MeshRenderer lightBulbMeshRenderer;
    [SerializeField] PushablePhysicalButton onButton;
    [SerializeField] ParticleSystem steamParticleSystem;
    Color lightbulbOffColor = Color.white;
    Color lightbulbOnColor = Color.black;
    /// <summary>
    /// Holds the serialized burst interval after Start overwrites steamParticleBurstDelay with the
    /// first-burst countdown.
    /// </summary>
    float startSteamParticleBurstDelay;

    [Header("Iron Type")]
    [SerializeField] bool isSteamIron = false;
    [SerializeField] float steamParticleBurstDelay;
    [SerializeField] float ironRate;
    float steamProgressPercentage = 0;

    [Header("UI")]
    [SerializeField] TextMeshProUGUI steamProgressText;
    [SerializeField] GameObject uiParentObj;
    [SerializeField] Transform steamProgressBackgroundTransform;
    Vector3 steamBackgroundCurrentScale;

    [Header("Audio")]
    [SerializeField] AudioSource steamSoundAudioSource;
    [SerializeField] AudioSource completedAudioSource;
    [SerializeField] AudioClip[] steamSounds;

    Hand cachedHand;

    [Button("Start Steam")]
    void TestSteam()
    {
        TurnOn();
        StartSteam();
    }

    public bool isOn { get; private set; } = false;
    public bool isIroning { get; private set; } = false;
    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;
        grabComponent.OnReleaseEvent += OnRelease;

        startSteamParticleBurstDelay = steamParticleBurstDelay;
        // The first burst comes 0.5 s after ironing starts; later bursts use the serialized
        // interval kept in startSteamParticleBurstDelay.
        steamParticleBurstDelay = 0.5f;

        onButton.localPressedEvent.AddListener(OnButtonClick);
        // Gives this iron its own material copy, so changing the bulb colour does not affect other
        // renderers that share the original.
        lightBulbMeshRenderer.material = new Material(lightBulbMeshRenderer.material);
        // The bar starts at zero width, but it is only shown once StartSteam first succeeds.
        steamBackgroundCurrentScale = new Vector3(0, steamProgressBackgroundTransform.localScale.y, steamProgressBackgroundTransform.localScale.z);
        uiParentObj.SetActive(false);
    }

    void OnGrab(Hand hand, Grabbable grabbable) {
        TakeControlOfChildren(hand, grabbable);
        cachedHand = hand;
    }

    void OnRelease(Hand hand, Grabbable grabbable)
    {
        ReleaseChildren(hand, grabbable);
        cachedHand = null;
    }

    private void TakeControlOfChildren(Hand hand, Grabbable grabbable)
    {
        // Passing true includes inactive children, and GetComponentsInChildren also returns the
        // iron's own controller.
        GrabbableNetworkController[] childrenWithGrabbable = GetComponentsInChildren<GrabbableNetworkController>(true);
        foreach (GrabbableNetworkController c in childrenWithGrabbable)
        {
            c.ToggleKinematicNetworked(false);
            c.GetGrabbable.isGrabbable = true;
            // Running this inside the loop means the iron's own controller ends up kinematic even
            // after its own iteration sets it non-kinematic.
            GetComponent<GrabbableNetworkController>().ToggleKinematicNetworked(true);
            c.ControlObject(hand, c.GetGrabbable);
        }
    }
    void ReleaseChildren(Hand hand, Grabbable grabbable)
    {
        foreach (GrabbableNetworkController c in GetComponentsInChildren<GrabbableNetworkController>(true))
        {
            // Hands back every controller taken in TakeControlOfChildren, inactive ones included.
            c.ReleaseObject(hand, c.GetGrabbable);
        }
    }

    private void OnButtonClick()
    {
        if(isOn)
        {
            TurnOff();
        }
        else
        {
            TurnOn();
        }
    }

    void TurnOn()
    {
        isOn = true;
        lightBulbMeshRenderer.material.color = lightbulbOnColor;
        lightBulbMeshRenderer.material.EnableKeyword("_EMISSION");
    }

    void TurnOff()
    {
        isOn = false;
        lightBulbMeshRenderer.material.color = lightbulbOffColor;
        lightBulbMeshRenderer.material.DisableKeyword("_EMISSION");
    }

    public SteamIronCompleteDelegate OnSteamStart;

    public void StartSteam()
    {
        if (isOn)
        {
            // OnSteamStart fires and the UI appears only on the first successful start; calls made
            // while the iron is off do nothing.
            if (!hasActivatedUI)
            {
                OnSteamStart?.Invoke();
                uiParentObj.SetActive(true);
                hasActivatedUI = true;
            }
            isIroning = true;
        }

    }

    public void StopSteam()
    {
        // Only this clears isIroning; turning the iron off leaves it set.
        isIroning = false;
    }

    bool isComplete = false;
    bool hasActivatedUI = false;

    // Update is called once per frame
    void Update()
    {
        if (isIroning)
        {
            // The countdown runs only while ironing. When isSteamIron is false it is never reset,
            // so once it reaches zero the haptic pulse repeats every frame.
            steamParticleBurstDelay -= Time.deltaTime;
            if (steamParticleBurstDelay <= 0)
            {
                if(isSteamIron)
                {
                    steamParticleSystem.Play();
                    steamSoundAudioSource.PlayOneShot(GetRandomSteamSound());
                    steamParticleBurstDelay = startSteamParticleBurstDelay;
                }

                if (cachedHand)
                {
                    cachedHand.PlayHapticVibration(0.5f, 0.5f);
                }
            }

            // Progress grows by ironRate per second of ironing, so a rate of 0.2 fills the bar in
            // 5 s; steam bursts go on after completion.
            if (steamProgressPercentage < 1f)
            {
                steamProgressPercentage += Time.deltaTime * ironRate;
                steamBackgroundCurrentScale.x = steamProgressPercentage;
                steamProgressBackgroundTransform.localScale = steamBackgroundCurrentScale;
                SetSteamProgressText(steamProgressPercentage * 100);
                
            }
            else
            {
                // isComplete keeps the completion event and sound to a single time, however long
                // ironing continues.
                if(!isComplete)
                {
                    uiParentObj.SetActive(false);
                    SteamIronComplete?.Invoke();
                    completedAudioSource.Play();
                    isComplete = true;
                }
            }
        }
    }

    private void SetSteamProgressText(float percentage)
    {
        steamProgressText.text = string.Format("Steam Progress {0}%", (int)percentage);
    }

    private AudioClip GetRandomSteamSound()
    {
        int randomClip = Random.Range(0, steamSounds.Length);
        steamSoundAudioSource.pitch = Random.Range(0.9f,1.1f);
        return steamSounds[randomClip];
    }
}
