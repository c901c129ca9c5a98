/*
 * A side panel that shows a case's header, translated description and difficulty stars, plus a
 * depart flow. Button clicks send telegrams so every client shows the confirmation menu, hides it,
 * or runs the departure. On yes, the module's unlock status is checked. If it is unlocked, a
 * coroutine plays drums and then van audio and pilots to the module after 3.5 seconds; otherwise
 * moduleIsNotPurchasedEvent fires. InitOnOpen must have set moduleName beforehand.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WhiteboardSideUI : Photon.Pun.MonoBehaviourPun, ILazyTelegram {
    [SerializeField] TextMeshProUGUI headerText;
    [SerializeField] TextMeshProUGUI description;

    [SerializeField] Sprite starFilledSprite;
    [SerializeField] Sprite starEmptySprite;

    [SerializeField] GameObject UIParent;

    [SerializeField] List<Image> stars;

    [SerializeField] Button departButton;

    /// <summary>
    /// True while the departure coroutine runs, so a repeated yes stops it before starting again.
    /// </summary>
    bool isRunningCoroutineAction;

    string moduleName;

    Coroutine cachedCoroutine;

    [SerializeField] InRoomPiloting inRoomPilotingRef;
    [SerializeField] UnityEngine.Events.UnityEvent moduleIsNotPurchasedEvent;

    [Header("Are you sure menu")]
    [SerializeField] GameObject areYouSureMenu;
    [SerializeField] Button areYouSureYesButton;
    [SerializeField] Button areYouSureNoButton;

    [Header("Audio")]
    [SerializeField] AudioSource dramaticDrumsAudioSource;
    [SerializeField] AudioSource vanStartUpAudioSource;

    void Start() {
        departButton.onClick.AddListener(ClickDepartButtonNetworked);

        areYouSureYesButton.onClick.AddListener(AreYouSureClickYesNetworked);
        areYouSureNoButton.onClick.AddListener(AreYouSureClickNoNetworked);

    }
    public void InitOnOpen(string headerText, string descriptionTranslationKey, int starCount, string moduleName) {
        ResetStars();

        // starCount must not exceed the number of stars, or indexing throws. For example, 3 with
        // five stars fills the first three, and 0 leaves all empty.
        for (int i = 0; i < starCount; i++) {
            stars[i].sprite = starFilledSprite;
        }

        this.UIParent.SetActive(true);
        this.headerText.text = headerText;

        VXRLTranslationHandler.Translate(description, descriptionTranslationKey);

        this.moduleName = moduleName;


    }

    void ClickDepartButtonNetworked() {
        // The literal name must match the "ClickDepart" registration. RpcTarget.All is not
        // buffered, so late joiners do not see the menu.
        this.photonView.SendTelegram("ClickDepart", RpcTarget.All);
    }

    void ClickDepartButton() {

        areYouSureMenu.gameObject.SetActive(true);
    }

    void AreYouSureClickYesNetworked(){
        // Buffered, unlike the menu telegrams, so clients joining later also replay the departure.
        this.photonView.SendTelegram(nameof(AreYouSureClickYes), RpcTarget.AllBuffered);
    }
    void AreYouSureClickYes() {
        TeleportClassToLocation();
    }

    void AreYouSureClickNoNetworked()
    {
        Debug.LogError("CLICK NO");
        this.photonView.SendTelegram(nameof(AreYouSureClickNo), RpcTarget.All);
    }

    void AreYouSureClickNo() {
        areYouSureMenu.SetActive(false);
    }

    void TeleportClassToLocation() {
        // Stops any earlier run before starting another.
        if (isRunningCoroutineAction) {
            StopCoroutine(cachedCoroutine);
            isRunningCoroutineAction = false;
        }

        if (InRoomPiloting.CheckUnlockedStatus(moduleName)) {
            Debug.LogError("IS UNLOCKED!");
            isRunningCoroutineAction = true;
            cachedCoroutine = StartCoroutine(LoadIntoModuleCoroutine());
        } else {
            Debug.LogError("IS NOT UNLOCKED!");
            moduleIsNotPurchasedEvent?.Invoke();
        }
    }
    IEnumerator LoadIntoModuleCoroutine() {
        areYouSureMenu.SetActive(false);
        // Disabling the button component blocks further depart clicks while loading.
        departButton.enabled = false;
        VXRLPlayerColorFilter.ColorFilterChange(Color.black, 2f, true);
        dramaticDrumsAudioSource.Play();
        yield return new WaitForSeconds(0.5f);
        vanStartUpAudioSource.Play();

        yield return new WaitForSeconds(3f);
        inRoomPilotingRef.PilotToModule(moduleName);
        // Cleared only after piloting has been requested.
        isRunningCoroutineAction = false;
    }


    void ResetStars() {
        // Empties every star first so a lower count does not keep stars from an earlier case.
        foreach (var item in stars) {
            item.sprite = starEmptySprite;
        }
    }

    #region Telegrams
    public void LazyRegister() {
        Telegram.Register(nameof(AreYouSureClickYes), this.photonView,AreYouSureClickYes);
        Telegram.Register(nameof(AreYouSureClickNo), this.photonView, AreYouSureClickNo);
        Telegram.Register("ClickDepart", this.photonView, ClickDepartButton);

    }
    #endregion
}
