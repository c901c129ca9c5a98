/*
 * Networked lifting tape. While held and empty, touching a collectable fingerprint surface sends a
 * buffered telegram to all clients. That telegram snaps the tape to the surface's tape offset,
 * copies the print's mesh and colour onto the tape and remembers the source surface. While
 * carrying a print, touching an empty recording card sends a second telegram that snaps the tape
 * there, gives the card the player's nickname and source surface, and hides the tape. Both actions
 * add lab report lines and points in the trigger call itself and force the hand to let go;
 * LazyRegister binds the telegram names to their handlers.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class FingerprintLiftingTape : MonoBehaviourPun, TelegramSystem.ILazyTelegram
{
    [SerializeField] GameObject fingerprintOnTapeObject;
    [SerializeField] MeshFilter fingerprintMeshFilter;
    MeshRenderer fingerprintRenderer;

    /// <summary>
    /// Chooses between the collect path and the place path in OnTriggerEnter.
    /// </summary>
    bool hasFingerprint;

    #region Audio
    [SerializeField, Header("Audio")] AudioSource tapeStickAudioSource;
    [SerializeField] AudioSource tapePeelAudioSource;
    [SerializeField] AudioSource firstRemoveAudioSource;
    #endregion

    FingerprintSurface cachedFingerprintSurface;

    Autohand.Grabbable grabComponent;

    /// <summary>
    /// Makes the first-grab sound play only once per tape.
    /// </summary>
    bool hasBeenGrabbed;

    void Start() {
        grabComponent = GetComponent<Autohand.Grabbable>();
        grabComponent.onGrab.AddListener(OnGrab);

        fingerprintOnTapeObject.SetActive(false);

        fingerprintRenderer = fingerprintMeshFilter.GetComponent<MeshRenderer>();

        // Get a unique instance of the material so our color lerp does not throw a fit when multiple sprayable papers are spawned.
        fingerprintRenderer.material = new Material(fingerprintRenderer.material);
    }

    void OnGrab(Autohand.Hand hand, Autohand.Grabbable grabble) {
        if (!hasBeenGrabbed) {
            firstRemoveAudioSource.Play();
            hasBeenGrabbed = true;
        }
    }

    void OnTriggerEnter(Collider other) {

        // Collect Fingerprint.
        if (!hasFingerprint) {
            // Collecting needs the surface tag, a holding hand and a print that has finished
            // revealing. The report lines and +15 points are added here, outside the telegram
            // handler.
            if (other.gameObject.IsTaggedAs("FingerprintSurface") && grabComponent.IsHeld()
                && other.gameObject.GetPhotonView().GetComponent<FingerprintSurface>().isFingerprintReadyForCollection) {
                CollectFingerprintNetworked(other.gameObject.GetPhotonView().ViewID);

                // The location is named only if cachedFingerprintSurface is already set when this
                // runs; otherwise the generic line is written.
                if (cachedFingerprintSurface) {
                    LabReport.Instance.AddWithTimeStamp("Lifted a latent fingerprint from - " + cachedFingerprintSurface.locationOfPrint + ".");
                }
                else {
                    LabReport.Instance.AddWithTimeStamp("Lifted a latent fingerprint.");
                }

                LabReport.Instance.SessionPointsTotal += 15;
                LabReport.Instance.AddWithTimeStamp(string.Format("|+15 pts for lifting fingerprint. Total player score: {0}", LabReport.Instance.SessionPointsTotal));

                // The forced release ends the hold right after each lift.
                grabComponent.ForceHandsRelease();
            }
        }
        // Place Fingerprint.
        else {
            if (other.gameObject.IsTaggedAs("FingerprintRecordingPaper") && grabComponent.IsHeld()
                && !other.gameObject.GetPhotonView().GetComponent<SingleFingerprintCard>().hasFingerprint) {
                PlaceFingerprintOnRecordingPaperNetworked(PhotonNetwork.NickName, other.gameObject.GetPhotonView().ViewID);

                if (cachedFingerprintSurface) {
                    LabReport.Instance.AddWithTimeStamp("Recorded a fingerprint - from " + cachedFingerprintSurface.locationOfPrint + ".");
                }
                else {
                    LabReport.Instance.AddWithTimeStamp("Recorded a fingerprint");
                }

                LabReport.Instance.SessionPointsTotal += 20;
                LabReport.Instance.AddWithTimeStamp(string.Format("|+20 pts for recording fingerprint. Total player score: {0}", LabReport.Instance.SessionPointsTotal));

                grabComponent.ForceHandsRelease();
            }
        }
    }

    void CollectFingerprintNetworked(int viewID) {
        // AllBuffered also replays the collection for clients that join later.
        base.photonView.SendTelegram("CollectFingerprint", Photon.Pun.RpcTarget.AllBuffered, viewID);
    }

    // Collect the fingerprint from the surface on tape.
    void CollectFingerprint(int viewID) {
        PhotonView surfacePhotonView = PhotonView.Find(viewID);
        FingerprintSurface fingerprintSurface = surfacePhotonView.GetComponent<FingerprintSurface>();

        // Make sure our fingerprint is fully visible.
        if (fingerprintSurface.isFingerprintReadyForCollection) {
            transform.position = fingerprintSurface.tapePlaceOffset.position;
            transform.rotation = fingerprintSurface.tapePlaceOffset.rotation;

            tapeStickAudioSource.Play();

            fingerprintMeshFilter.mesh =  fingerprintSurface.fingerprintObjectMeshFilter.mesh;

            // The tape copies the print's full material colour, including the alpha reached by
            // dusting.
            fingerprintRenderer.material.color = fingerprintSurface.fingerprintObjectMeshRenderer.material.color;

            fingerprintOnTapeObject.SetActive(true);
            cachedFingerprintSurface = fingerprintSurface;

            hasFingerprint = true;

        }
    }

    void PlaceFingerprintOnRecordingPaperNetworked(string userName, int viewID) {
        base.photonView.SendTelegram("PlaceFingerprintOnRecordingPaper", Photon.Pun.RpcTarget.AllBuffered, userName, viewID);
    }

    void PlaceFingerprintOnRecordingPaper(string userName, int viewID) {
        PhotonView recordingPaperPhotonView = PhotonView.Find(viewID);
        SingleFingerprintCard singleFingerprintCard = recordingPaperPhotonView.GetComponent<SingleFingerprintCard>();

        // Checked again on each receiving client, so a card that already holds a print is not
        // overwritten.
        if (!singleFingerprintCard.hasFingerprint) {
            transform.position = singleFingerprintCard.tapePlaceOffset.position;
            transform.rotation = singleFingerprintCard.tapePlaceOffset.rotation;

            tapeStickAudioSource.Play();

            singleFingerprintCard.RecieveFingerprint(userName, cachedFingerprintSurface);

            fingerprintOnTapeObject.SetActive(false);
            hasFingerprint = false;

            // The whole tape object is deactivated after placing, so one tape records one print.
            gameObject.SetActive(false);
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.gameObject.IsTaggedAs("FingerprintSurface")) {
            if (other.gameObject.GetComponent<FingerprintSurface>()) {

                // The peel sound plays only when leaving a print that was ready for collection, or
                // a recording card.
                if (other.gameObject.GetComponent<FingerprintSurface>().isFingerprintReadyForCollection) {
                    tapePeelAudioSource.Play();
                }
            }
        }
        else if (other.gameObject.IsTaggedAs("FingerprintRecordingPaper")) {
            tapePeelAudioSource.Play();
        }
    }

    /// <summary>
    /// Maps the names used by SendTelegram to the handlers. The names and parameter types (int;
    /// string, int) must match the send calls.
    /// </summary>
    public void LazyRegister()
    {
        TelegramSystem.Telegram.Register("CollectFingerprint", photonView, new System.Action<int>(CollectFingerprint));
        TelegramSystem.Telegram.Register("PlaceFingerprintOnRecordingPaper", photonView, new System.Action<string, int>(PlaceFingerprintOnRecordingPaper));
    }
}
