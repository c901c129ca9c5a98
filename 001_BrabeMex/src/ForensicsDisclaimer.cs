/*
 * Drives the two-page disclaimer panel: Awake wires platform detection to the VR or desktop
 * instructions and picks a random translated quote, Acknowledge flips to the second page and sets
 * hasAcknowledged, and Begin starts the music and hides the panel. ForensicsInventory reads
 * hasAcknowledged and calls Begin when the inventory first opens after acknowledgement.
 */
using NaughtyAttributes;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ForensicsDisclaimer : MonoBehaviour
{
    [SerializeField]
    private bool disableIfInEditor = true;

    [Header("Audio")]
    [SerializeField]
    private bool playsMusicOffTheBat;

    [ShowIf("playsMusicOffTheBat")]
    [SerializeField]
    private AudioSource sceneMusic;

    [SerializeField]
    private AudioSource pageTurnAudioSource;

    [Header("UI")]
    [SerializeField]
    private GameObject body1;

    [SerializeField]
    private GameObject body2;

    [SerializeField]
    private Button acknowledgeButton;

    [SerializeField]
    private Button beginButton;

    [SerializeField]
    private GameObject desktopInstruction;

    [SerializeField]
    private GameObject vrInstruction;

    [SerializeField]
    private TextMeshProUGUI quoteBody;

    [Header("Quote")]
    [SerializeField]
    private WelcomeQuote[] quotes;

    [SerializeField]
    private UniversalPlatformDetector platformDetector;

    public bool hasAcknowledged { get; set; }

    private void Awake()
    {
        platformDetector.GenericPCVRDetector.AddListener(OnXRDetect);
        platformDetector.GenericStandaloneVRDetector.AddListener(OnXRDetect);
        platformDetector.NoVRDesktopDetector.AddListener(OnDesktopDetect);

        SetQuote();
    }

    private void Start()
    {
        if (playsMusicOffTheBat)
        {
            // Music meant to play from the outset is stopped here and only restarted by Begin.
            sceneMusic.Stop();
        }

        acknowledgeButton.onClick.AddListener(Acknowledge);
        beginButton.onClick.AddListener(Begin);
    }

    private void SetQuote()
    {
        // Random.Range with ints excludes the upper bound, so the index runs from 0 to Length - 1;
        // an empty quotes array makes the lookup throw.
        int randomIndex = Random.Range(0, quotes.Length);
        var randomQuote = quotes[randomIndex];

        VXRLTranslationHandler.Translate(quoteBody, randomQuote.translationKey);
    }

    private void Acknowledge()
    {
        body1.SetActive(false);
        body2.SetActive(true);
        pageTurnAudioSource.Play();

        // Stays true once set; the inventory checks it before closing the disclaimer.
        hasAcknowledged = true;
    }

    public void Begin()
    {
        if (playsMusicOffTheBat)
        {
            sceneMusic.Play();
        }

        pageTurnAudioSource.Play();
        gameObject.SetActive(false);
    }

    private void OnDesktopDetect()
    {
        vrInstruction.gameObject.SetActive(false);
        desktopInstruction.gameObject.SetActive(true);
    }

    private void OnXRDetect()
    {
        vrInstruction.gameObject.SetActive(true);
    }
}
