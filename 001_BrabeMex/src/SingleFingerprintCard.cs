/*
 * A fingerprint card that receives a lifted print. It copies the print's mesh and color onto its
 * own card object, fills in the case text, marks itself as evidence, and records the print with
 * the FingerprintCompletion instance. Start sets the date and agency text, caches the print
 * components, and hides all seven text fields at alpha 0. SetText then starts a per-frame fade in
 * Update that raises every field together. Start must run before RecieveFingerprint, which relies
 * on the cached mesh filter and material.
 */
using UnityEngine;
using VXR.SDK.CaseManagement;
using TMPro;

public class SingleFingerprintCard : MonoBehaviour {

    void Start() {

        agencyOfficeText.text = "Crestwood Police Department";
        // Uses the local clock as month/day/year with no zero padding.
        dateText.text = $"{System.DateTime.Now.Month}/{System.DateTime.Now.Day}/{System.DateTime.Now.Year}";

        fingerprintMeshFilter = fingerprintOnCardObject.GetComponent<MeshFilter>();
        fingerprintMeshRenderer = fingerprintOnCardObject.GetComponent<MeshRenderer>();
        // A private copy of the material lets each card's print color change without affecting
        // other renderers.
        fingerprintMeshRenderer.material = new Material(fingerprintMeshRenderer.material);

        // These are the fields faded together. Only dateText's alpha decides when the fade ends.
        textsOnPaper = new TextMeshProUGUI[7] { dateText, caseNumberText, liftNumberText, locationText, printLiftedFromText, liftedByText, agencyOfficeText };
        foreach (TextMeshProUGUI textInstance in textsOnPaper) {
            textInstance.alpha = 0f;
        }

    }

    public bool hasFingerprint { get; private set; }


    public void RecieveFingerprint(string userName, FingerprintSurface incomingFingerprintSurface) {

        // The card shows the same mesh the surface's print object uses.
        fingerprintMeshFilter.mesh = incomingFingerprintSurface.fingerprintObjectMeshFilter.mesh;
        fingerprintMeshRenderer.material.color = incomingFingerprintSurface.fingerprintObjectMeshRenderer.material.color;

        fingerprintOnCardObject.SetActive(true);

        SetText(userName, incomingFingerprintSurface);

        // Adding this component makes the card count as miscellaneous physical evidence.
        ForensicsPhysicalEvidence physicalEvidence = gameObject.AddComponent<ForensicsPhysicalEvidence>();
        physicalEvidence.isMiscEvidence = true;

        // Creates the completion tracker on first use if none exists yet.
        if (FingerprintCompletion.Instance == null) {
            FingerprintCompletion.Instance = new FingerprintCompletion();
        }
        FingerprintCompletion.Instance.CollectFingerprint(incomingFingerprintSurface.originalFingerprintMesh);

    }

    [Header("Text Refs")]
    [SerializeField] private TextMeshProUGUI dateText;
    [SerializeField] private TextMeshProUGUI caseNumberText;
    [SerializeField] private TextMeshProUGUI liftNumberText;
    [SerializeField] private TextMeshProUGUI locationText;
    [SerializeField] private TextMeshProUGUI printLiftedFromText;
    [SerializeField] private TextMeshProUGUI liftedByText;
    [SerializeField] private TextMeshProUGUI agencyOfficeText;

    [Header("Text Lerp")]
    [SerializeField] private float textLerpSpeed;
    private bool isLerpingText;
    private void SetText(string userName, FingerprintSurface incomingFingerprintSurface) {


        caseNumberText.text = incomingFingerprintSurface.caseNumber;
        locationText.text = incomingFingerprintSurface.houseAddress;
        printLiftedFromText.text = incomingFingerprintSurface.locationOfPrint;
        liftedByText.text = userName;

        penScribbleAudioSource.Play();

        // Update picks this flag up on the next frame and starts the fade.
        isLerpingText = true;


    }

    public void SetLiftNumber(int liftNumber) {
        // The lift number is filled separately from SetText.
        liftNumberText.text = $"{liftNumber}";

    }

    [NaughtyAttributes.Button("Text Lerp", NaughtyAttributes.EButtonEnableMode.Always)]
    void TextLerpTest() {
        penScribbleAudioSource.Play();

        isLerpingText = true;

    }

    private void Update() {
        if (isLerpingText) {
            // The fade is per frame, not per second. With textLerpSpeed 0.05, about 20 frames
            // reach alpha 1. All fields are then set to exactly 1 and the fade stops.
            if (dateText.alpha >= 1f) {
                foreach (var item in textsOnPaper) {
                    item.alpha = 1f;
                }
                isLerpingText = false;
            } else {
                foreach (var item in textsOnPaper) {
                    item.alpha += textLerpSpeed;
                }
            }
        }
    }

    [Header("Transforms")]
    public Transform tapePlaceOffset;

    [Header("Fingerprint")]
    [SerializeField] private GameObject fingerprintOnCardObject;
    /// <summary>
    /// Cached in Start from fingerprintOnCardObject.
    /// </summary>
    MeshFilter fingerprintMeshFilter;
    MeshRenderer fingerprintMeshRenderer;

    [Header("Audio")]
    [SerializeField] AudioSource penScribbleAudioSource;

    private TextMeshProUGUI[] textsOnPaper;

}
