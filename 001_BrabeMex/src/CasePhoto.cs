/*
 * Clicking a case photo plays a marker trail around four points, asks every client to open the
 * whiteboard side page for this case, and clears the trails on the other photos. The open request
 * is sent by name through SendTelegram with RpcTarget.AllBuffered, so clients that join later also
 * replay it. LazyRegister binds that name to OpenSidePage on this PhotonView. The trail runs spot
 * 1 to 2 to 3 to 4 and back to 1 through chained LeanTween completions.
 */
using NaughtyAttributes;
using TelegramSystem;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Misc;

public class CasePhoto : Photon.Pun.MonoBehaviourPun, ILazyTelegram {
    public Button button;
    [SerializeField] LeanTweenType easetype;
    [SerializeField] CasePhoto[] otherCasePhotos;
    [SerializeField] WhiteboardSideUI whiteboardSidePage;

    [SerializeField] string moduleName;

    [SerializeField] string address;
    [SerializeField] int descriptionTranslationIndex;
    [SerializeField] string descriptionTranslationKey;

    [SerializeField] int difficultyOutOfFive;

    [Header("Trails")]
    [SerializeField] TrailRenderer trailRenderer;
    [SerializeField] int trailTime;
    [SerializeField] float trailDurationToCross;

    [SerializeField] Transform trailSpot1;
    [SerializeField] Transform trailSpot2;
    [SerializeField] Transform trailSpot3;
    [SerializeField] Transform trailSpot4;

    [Header("Audio")]
    [SerializeField] AudioSource markerAudio;
    [SerializeField] AudioSource sidePageOpenAudio;

    [NaughtyAttributes.Button("TestTrail", NaughtyAttributes.EButtonEnableMode.Always)]
    public void TestTrail() {
        PlayTrail();
    }

    [NaughtyAttributes.Button("ResetTrail", NaughtyAttributes.EButtonEnableMode.Always)]
    public void ResetTrail() {
        // Zero trail time hides the trail, and snapping back to the first spot makes the next
        // PlayTrail start its loop there.
        trailRenderer.time = 0;
        trailRenderer.transform.position = trailSpot1.position;
    }

    void Start() {
        button.onClick.AddListener(OnClicked);
    }

    void OnClicked () {
        PlayTrail();
        OpenSidePageNetworked();
        
        foreach (var photo in otherCasePhotos) {
            photo.Deselect();
        }
    }



    void OpenSidePageNetworked () {
        // The telegram name must match the one registered in LazyRegister, or no client runs
        // OpenSidePage.
        this.photonView.SendTelegram(nameof(OpenSidePage), Photon.Pun.RpcTarget.AllBuffered);
    }

    void OpenSidePage () {
        whiteboardSidePage.InitOnOpen(address, descriptionTranslationKey, difficultyOutOfFive, moduleName);
        sidePageOpenAudio.Play();
    }

    public void PlayTrail() {
        markerAudio.Play();

        // A non-zero trail time keeps the drawn path visible; Deselect sets it back to 0 to erase
        // it.
        trailRenderer.time = trailTime;

        MoveTrailOne();
    }

    void MoveTrailOne() {
        // Each leg starts the next when it completes, and every leg lasts trailDurationToCross, so
        // a value of 0.5 gives a full loop of 2 seconds.
        LeanTween.move(trailRenderer.gameObject, trailSpot2.position, trailDurationToCross).setEase(easetype).setOnComplete(() => { MoveTrailTwo(); return; });
    }

    void MoveTrailTwo() {
        LeanTween.move(trailRenderer.gameObject, trailSpot3.position, trailDurationToCross).setEase(easetype).setOnComplete(() => { MoveTrailThree(); return;  });
    }

    void MoveTrailThree() {
        LeanTween.move(trailRenderer.gameObject, trailSpot4.position, trailDurationToCross).setEase(easetype).setOnComplete(() => { MoveTrailFour(); return; });
    }

    void MoveTrailFour() {
        // The last leg has no completion callback, so the trail stops at the first spot after one
        // loop.
        LeanTween.move(trailRenderer.gameObject, trailSpot1.position, trailDurationToCross).setEase(easetype);
    }

    public void Deselect() {
        trailRenderer.time = 0f;
    }

    #region Telegrams

    public void LazyRegister() {

        // Maps an incoming telegram of this name on this view to OpenSidePage.
        Telegram.Register(nameof(OpenSidePage), this.photonView, OpenSidePage);

    }

    #endregion
}
