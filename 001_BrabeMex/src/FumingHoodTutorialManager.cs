/*
 * Guides a player through a fuming hood experiment by reacting to events from a FumingHood on the
 * same GameObject. Hint objects and placement spheres are shown or hidden as the evidence, glue
 * tray and flask are placed or removed and as the doors open or close. A four-page diagram screen
 * shows a description page, a progress page, a complete page, or a warning for each failed start
 * check. The progress bar follows the first fingerprint's lerpAlpha. FixedUpdate shows the
 * close-door hint once when evidence and a heated glue tray are ready, and polls progress while
 * the progress page is active.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FumingHoodTutorialManager : MonoBehaviour
{
    [Header("UI Tutorial")]
    [SerializeField] private GameObject pressFennoLinUIHint;
    [SerializeField] private GameObject pressCloseDoorUIHint;
    [SerializeField] private GameObject pressStartExperimentDoorUIHint;
    [SerializeField] private GameObject placeEvidenceSphere;
    [SerializeField] private GameObject placeTraySphere;
    [SerializeField] private GameObject placeFlaskSphere;

    [Header("Fuming Hood Diagram Pages")]
    [SerializeField] private GameObject warningPage;
    [SerializeField] private TextMeshProUGUI warningPageDescriptionText;
    [SerializeField] private GameObject descriptionPage;
    [SerializeField] private GameObject progressPage;
    [SerializeField] private GameObject completePage;
    [SerializeField] private Transform progressBar;
    [SerializeField] private TextMeshProUGUI percentageText;

    [Header("Audio")]
    [SerializeField] private AudioSource allElementsSatisfiedAudioSource;

    private FumingHood fumingHood;
    private FingerprintSurface cachedFingerprint;
    private GameObject[] pages;

    /// <summary>
    /// Set only when start is pressed while its hint is showing; while it is true, FixedUpdate
    /// polls fingerprint progress.
    /// </summary>
    private bool isProgressPageActive;
    /// <summary>
    /// Progress value read on the previous FixedUpdate; once it reaches 1, the next tick swaps to
    /// the complete page.
    /// </summary>
    private float cachedFingerprintLerpAlpha;

    /// <summary>
    /// Latch that makes the close-door hint and its sound fire only once.
    /// </summary>
    private bool allElementsSatisfied;

    private void Start()
    {
        // Requires a FumingHood on the same GameObject; every handler below reads from it.
        fumingHood = GetComponent<FumingHood>();

        fumingHood.onDoorOpen += OnDoorOpen;
        fumingHood.onDoorClose += OnDoorClose;
        fumingHood.onEvidencePlace += OnEvidencePlace;
        fumingHood.onEvidenceRemove += OnEvidenceRemove;
        fumingHood.onFlaskPlace += OnFlaskPlace;
        fumingHood.onFlaskRemove += OnFlaskRemove;
        fumingHood.onGlueTrayPlace += OnTrayPlace;
        fumingHood.onGlueTrayRemove += OnTrayRemove;
        fumingHood.onPressStartExperiment += OnPressStartExperiment;

        fumingHood.onEvidenceNotFumable += OnEvidenceIsNotFumable;
        fumingHood.onFlaskWithNoWater += OnFlaskNoWater;
        fumingHood.onContainerDoorNotClosed += OnContainerDoorNotClosed;
        fumingHood.onDoorNotClosed += OnFumingHoodDoorNotClosed;
        fumingHood.onNoEvidencePlaced += OnNoEvidencePlaced;
        fumingHood.onHotPlateNotReady += OnHotplateNotReady;
        fumingHood.onNoFlaskPlaced += OnNoFlaskPlaced;

        // Array used by CloseAllPages; it holds every diagram page, the warning page included.
        pages = new GameObject[] { warningPage, descriptionPage, progressPage, completePage };
    }

    private void OnDoorOpen()
    {
        // Each hint acts as a step: a handler moves on only while its hint is still active, so
        // repeated events after that step do not reshow later hints.
        if (pressFennoLinUIHint.activeInHierarchy)
        {
            pressFennoLinUIHint.SetActive(false);

            if (!fumingHood.hasEvidencePlaced)
                placeEvidenceSphere.SetActive(true);
        }

        // Points at the glass container only while its door is closed, prompting the player to
        // open it.
        if (!fumingHood.fumingHoodContainer.IsDoorOpen)
            fumingHood.fumingHoodContainer.ActivateArrow(true);
    }

    private void OnDoorClose()
    {
        if (pressCloseDoorUIHint.activeInHierarchy)
        {
            pressCloseDoorUIHint.SetActive(false);
            pressStartExperimentDoorUIHint.SetActive(true);
        }

        fumingHood.fumingHoodContainer.ActivateArrow(false);
    }

    private void OnEvidencePlace()
    {
        // The tray, hot plate and flask prompts appear only when evidence placement was the
        // current step, and each one is skipped if that item is already done.
        if (placeEvidenceSphere.activeInHierarchy)
        {
            placeEvidenceSphere.SetActive(false);

            if (!fumingHood.hasGlueTrayPlaced)
                placeTraySphere.SetActive(true);

            if (!fumingHood.hotPlate.isTurnedOn)
                fumingHood.hotPlate.ActivateBobbingArrow(true);

            if (!fumingHood.hasFlaskPlaced)
                placeFlaskSphere.SetActive(true);
        }
    }

    private void OnEvidenceRemove()
    {
        // Removing evidence always reshows its sphere; if the experiment had finished, the screen
        // also goes back to the description page.
        placeEvidenceSphere.SetActive(true);

        if (completePage.activeInHierarchy)
        {
            completePage.SetActive(false);
            descriptionPage.SetActive(true);
        }
    }

    private void OnTrayPlace()
    {
        if (placeTraySphere.activeInHierarchy)
        {
            placeTraySphere.SetActive(false);

            if (!fumingHood.hasEvidencePlaced)
                placeEvidenceSphere.SetActive(true);

            if (!fumingHood.hotPlate.isTurnedOn)
                fumingHood.hotPlate.ActivateBobbingArrow(true);

            if (!fumingHood.hasFlaskPlaced)
                placeFlaskSphere.SetActive(true);
        }
    }

    private void OnTrayRemove()
    {
        placeTraySphere.SetActive(true);
    }

    private void OnFlaskPlace()
    {
        // Unlike evidence and tray placement, this does not check that its sphere was active
        // first, so it always clears the flask sphere.
        placeFlaskSphere.SetActive(false);

        if (!fumingHood.hasEvidencePlaced)
            placeEvidenceSphere.SetActive(true);

        if (!fumingHood.hasGlueTrayPlaced)
            placeTraySphere.SetActive(true);
    }

    private void OnFlaskRemove()
    {
        placeFlaskSphere.SetActive(true);
    }

    private void OnPressStartExperiment()
    {
        if (pressStartExperimentDoorUIHint.activeInHierarchy)
        {
            // Progress follows only the first fingerprint on the evidence, so the list needs at
            // least one entry here.
            cachedFingerprint = fumingHood.fingerprintsOnEvidence[0];

            pressStartExperimentDoorUIHint.SetActive(false);
            descriptionPage.SetActive(false);
            progressPage.SetActive(true);

            isProgressPageActive = true;
        }
    }

    private void FixedUpdate()
    {
        // Checks for glue on the hot plate's tray rather than hasGlueTrayPlaced, and does not
        // require the flask.
        if (!allElementsSatisfied && fumingHood.hasEvidencePlaced && fumingHood.hotPlate.DoesTrayHaveGlue() && fumingHood.hotPlate.isTurnedOn)
        {
            allElementsSatisfied = true;
            pressCloseDoorUIHint.SetActive(true);

            allElementsSatisfiedAudioSource.Play();
        }

        if (isProgressPageActive)
        {
            if (cachedFingerprintLerpAlpha < 1f)
            {
                // Example: a lerpAlpha of 0.456 shows "46%", because RoundToInt(45.6) is 46, and
                // sets the bar's x scale to 0.456.
                float alpha = cachedFingerprint.lerpAlpha;

                percentageText.text = string.Format("{0}%", Mathf.RoundToInt(alpha * 100));

                progressBar.transform.localScale = new Vector3(alpha, progressBar.transform.localScale.y, progressBar.transform.localScale.z);

                cachedFingerprintLerpAlpha = alpha;
            }
            else
            {
                progressPage.SetActive(false);
                completePage.SetActive(true);

                isProgressPageActive = false;
            }
        }
    }

    private void OnEvidenceIsNotFumable()
    {
        // Each warning handler clears every page, sets its message, and then shows the warning for
        // 3 s before falling back to the description page.
        CloseAllPages();
        SetWarningPageText("This evidence either does not have fingerprints or those fingerprints are not fumable.");

        StartCoroutine(WarningPageActivationCoroutine());
    }

    private void OnContainerDoorNotClosed()
    {
        CloseAllPages();
        SetWarningPageText("Cannot close fuming hood door while the glass container door is not closed.");

        StartCoroutine(WarningPageActivationCoroutine());
    }

    private void OnFlaskNoWater()
    {
        CloseAllPages();
        SetWarningPageText("Flask does not contain water! Please fill it up at a sink.");

        StartCoroutine(WarningPageActivationCoroutine());
    }

    private void OnFumingHoodDoorNotClosed()
    {
        CloseAllPages();
        SetWarningPageText("Fuming hood door is not closed! Please press the door button to close it.");

        StartCoroutine(WarningPageActivationCoroutine());
    }

    private void OnNoFlaskPlaced()
    {
        CloseAllPages();
        SetWarningPageText("No water flask placed inside the glass container!");

        StartCoroutine(WarningPageActivationCoroutine());
    }

    private void OnNoEvidencePlaced()
    {
        CloseAllPages();
        SetWarningPageText("No evidence placed inside the glass container!");

        StartCoroutine(WarningPageActivationCoroutine());
    }

    private void OnHotplateNotReady()
    {
        CloseAllPages();
        SetWarningPageText("Hotplate either does not have a glue tray with glue, or is not turned on.");

        StartCoroutine(WarningPageActivationCoroutine());
    }

    private void SetWarningPageText(string setText)
    {
        warningPageDescriptionText.text = setText;
    }

    /// <summary>
    /// Running coroutines are not stopped, so if two warnings start within 3 s, the earlier timer
    /// hides the warning and shows the description page.
    /// </summary>
    private IEnumerator WarningPageActivationCoroutine()
    {
        warningPage.SetActive(true);
        yield return new WaitForSeconds(3f);

        warningPage.SetActive(false);
        descriptionPage.SetActive(true);
    }

    private void CloseAllPages()
    {
        foreach (GameObject page in pages)
        {
            page.SetActive(false);
        }
    }
}
