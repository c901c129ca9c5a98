/*
 * Runs a shared in-game lab computer: its power state, a timed startup sequence, a taskbar clock,
 * and which page is showing. Each button click and page change goes through a Networked method.
 * That method sends a telegram to all clients, and the registered handler does the work on each of
 * them, so every client shows the same page and "Logged In" name. Start finds the pages, routes
 * each page's return request to the desktop, and powers the machine off and then on. Update counts
 * down the clock and fades the white screen cover once the startup coroutine enables the fade.
 */
using System.Collections;
using System.Collections.Generic;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class ForensicLabComputer : MonoBehaviourPun, ILazyTelegram
{
    [Header("Desktop")]
    [SerializeField] private LabComputerPage desktopPage;
    [SerializeField] private GameObject screenParentObject;
    [SerializeField] private Image screenCoverFilter;

    /// <summary>
    /// Every LabComputerPage under this object, found once at Start, including inactive ones and
    /// the desktop page itself.
    /// </summary>
    private LabComputerPage[] allPages;

    [Header("Task Bar")]
    [SerializeField] private TextMeshProUGUI taskbarTime;
    [SerializeField] private TextMeshProUGUI loggedInText;

    [Header("My Photos Page")]
    [SerializeField] private LabComputerPage photosPage;
    [SerializeField] private Button openPPDesktopButton;

    [Header("Fingerprint Comparison Page")]
    [SerializeField] private LabComputerPage fingerprintComparisonPage;
    [SerializeField] private Button openFCPDesktopButton;

    private bool isLerpingScreenCoverFilter;
    private float screenCoverFilterAlpha;
    private Color screenCoverColor;

    [Header("Audio")]
    [SerializeField] private AudioSource computerStartupAudioSource;
    [SerializeField] private AudioSource computerStartupChime;
    [SerializeField] private AudioSource computerAmbientAudioSource;
    [SerializeField] private AudioSource mouseClickAudioSource;

    private bool isOn;
    private Coroutine startupRoutine;

    private void Start()
    {
        // Inactive buttons are included, so buttons on hidden pages also send the click telegram.
        // A button that already has its own networked handler, such as a database entry, then
        // sends two telegrams per click.
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            button.onClick.AddListener(ClickButtonNetworked);
        }

        // includeInactive is true, so pages that start hidden are found and can be closed or
        // opened later.
        allPages = GetComponentsInChildren<LabComputerPage>(true);
        foreach (LabComputerPage page in allPages)
        {
            page.onRequestToReturnToDesktop += ReturnToDesktopNetworked;
        }

        openFCPDesktopButton.onClick.AddListener(OpenFingerprintComparisonPageNetworked);
        openPPDesktopButton.onClick.AddListener(OpenPhotosPageNetworked);

        // TurnOff first hides the screen and stops the ambient audio, so the startup sequence
        // always begins from a dark screen.
        TurnOff();
        TurnOn();
        RefreshTaskbarTime();

        screenCoverColor = Color.white;
    }

    private void OnEnable()
    {
        RefreshTaskbarTime();
    }

    /// <summary>
    /// Seconds left before Update refreshes the taskbar time, counted down by Time.deltaTime.
    /// </summary>
    float clockTimer = 10;
    private void Update()
    {
        clockTimer -= Time.deltaTime;
        if(clockTimer <= 0)
        {
            RefreshTaskbarTime();
        }

        if (isLerpingScreenCoverFilter)
        {
            LerpScreenCoverFilter();
        }
    }

    /// <summary>
    /// Public power switch; unlike navigation, it sends no telegram.
    /// </summary>
    public void ToggleOn()
    {
        if (isOn) TurnOff();
        else TurnOn();
    }

    private void TurnOn()
    {
        isOn = true;

        screenCoverColor = Color.white;
        screenCoverFilter.color = screenCoverColor;
        screenCoverFilterAlpha = 1f;

        // Keeps the handle so TurnOff can stop a startup that is still in progress.
        startupRoutine = StartCoroutine(StartupCoroutine());
    }

    private IEnumerator StartupCoroutine()
    {
        // Startup timeline: sound at 3 s, chime plus screen fade at 7 s, ambient loop at 10 s.
        // TurnOff stops this coroutine if it is still running.
        yield return new WaitForSeconds(3f);
        computerStartupAudioSource.Play();
        yield return new WaitForSeconds(4f);
        computerStartupChime.Play();
        // The screen appears at the 7 s mark under a fully opaque white cover, which Update then
        // fades out.
        screenParentObject.SetActive(true);
        isLerpingScreenCoverFilter = true;

        yield return new WaitForSeconds(3f);
        computerAmbientAudioSource.Play();
    }

    private void LerpScreenCoverFilter()
    {
        if (screenCoverFilterAlpha > 0)
        {
            // The fade steps once per frame, so its length depends on frame rate: 1 / 0.006 ≈ 167
            // frames, about 2.8 s at 60 fps.
            screenCoverFilterAlpha -= 0.006f;
            screenCoverColor.a = screenCoverFilterAlpha;
            screenCoverFilter.color = screenCoverColor;
        }
        else isLerpingScreenCoverFilter = false;
    }

    private void TurnOff()
    {
        // Stopping the coroutine before its 7 s step keeps the screen from reappearing after
        // power-off.
        if (startupRoutine != null) StopCoroutine(startupRoutine);
        startupRoutine = null;
        screenParentObject.SetActive(false);
        computerAmbientAudioSource.Stop();
        isOn = false;
    }

    private void RefreshTaskbarTime()
    {
        // "h:mm tt" gives 12-hour time with an AM/PM designator, such as "3:05 PM", in the current
        // culture.
        taskbarTime.text = System.DateTime.Now.ToString("h:mm tt");
    }

    public void CloseAllPages()
    {
        foreach (LabComputerPage computerPage in allPages)
            computerPage.gameObject.SetActive(false);
    }

    private void ReturnToDesktopNetworked()
    {
        photonView.SendTelegram("ReturnToDesktop", RpcTarget.All);
    }

    private void ReturnToDesktop()
    {
        CloseAllPages();
        // The desktop is one of allPages, so CloseAllPages hides it and this line shows it again.
        desktopPage.gameObject.SetActive(true);
    }

    private void OpenPhotosPageNetworked()
    {
        // Sends the local player's nickname, so every client shows the same detective name on the
        // opened page.
        photonView.SendTelegram("OpenPhotosPage", RpcTarget.All, PhotonNetwork.NickName);
    }

    private void OpenPhotosPage(string detectiveName)
    {
        CloseAllPages();
        photosPage.gameObject.SetActive(true);
        // The page is activated before OpenPage fills in its photo, time and name.
        photosPage.OpenPage(detectiveName);
    }

    private void OpenFingerprintComparisonPageNetworked()
    {
        // The telegram name differs from the method name; it must match the string registered in
        // LazyRegister.
        photonView.SendTelegram("OpenFPCPhotoSelectionPage", RpcTarget.All, PhotonNetwork.NickName);
    }

    private void OpenFingerprintComparisonPage(string detectiveName)
    {
        CloseAllPages();
        fingerprintComparisonPage.gameObject.SetActive(true);
        fingerprintComparisonPage.OpenPage(detectiveName);
    }

    private void ClickButtonNetworked()
    {
        // Any button under this computer sends the clicker's nickname, so each click updates
        // "Logged In" and plays the click sound on every client.
        photonView.SendTelegram("ClickButton", RpcTarget.All, PhotonNetwork.NickName);
    }

    private void ClickButton(string detectiveName)
    {
        loggedInText.text = "Logged In: " + detectiveName;
        mouseClickAudioSource.Play();
    }

    public void LazyRegister()
    {
        // Parameterless and string handlers are registered by name; each name must match the
        // string used in the matching SendTelegram call.
        Telegram.Register("ReturnToDesktop", photonView, ReturnToDesktop);
        Telegram.Register("OpenFPCPhotoSelectionPage", photonView, OpenFingerprintComparisonPage);
        Telegram.Register("OpenPhotosPage", photonView, OpenPhotosPage);
        Telegram.Register("ClickButton", photonView, ClickButton);
    }
}
