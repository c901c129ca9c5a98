/*
 * Drives an iodine fingerprint paper in two stages. First, every fingerprint place surface must
 * report a press; only then do the placeholder pieces subscribe to snips. Each snip plays a sound,
 * detaches and shows the matching fall piece, and lets it drop under gravity; after two seconds
 * the piece is frozen and made grabbable. When the snip count reaches the number of placeholders,
 * the canvas is hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace

public class IodinePaper : MonoBehaviour
{

    #region PaperPieceRef
    [Header("Paper Piece Refs")]
    [SerializeField] private IodinePaperPlaceholderPiece[] placeholderPieces;
    [SerializeField] private GameObject[] fallPieces;
    #endregion

    #region FingerprintPlaceSurfaceRef
    [SerializeField] private FingerprintPlaceSurface[] fingerprintPlaceSurfaces;
    #endregion

    [SerializeField] private GameObject canvasObject;

    #region Audio
    [Header("Audio")]
    [SerializeField] private AudioSource snipPaperAudioSource;
    #endregion

    #region Private Fields

    private int snipCount;
    
    private int fingerprintPlaceCount;
    private bool hasPlacedAllFingerprints;
    #endregion
    
    private void Start()
    {
        foreach (var surface in fingerprintPlaceSurfaces)
        {
            surface.OnFingerprintPress += PlaceFingerprint;
        }

        foreach (var fallpiece in fallPieces)
        {
            // Fall pieces start ungrabbable; SetFallPieceKinematicRoutine sets both hands once the
            // piece has landed.
            fallpiece.GetComponent<Autohand.Grabbable>().handType = Autohand.HandType.none;
        }
    }

    private void OnSnipPaperPiece(IodinePaperPlaceholderPiece snippedPiece)
    {
        snipCount++;
        snipPaperAudioSource.Play();
        // Pieces are matched by array index, e.g. placeholder 2 drops fallPieces[2], so both
        // arrays must share their order. A piece missing from placeholderPieces gives -1 and the
        // indexing throws.
        var fallpiece = fallPieces[System.Array.IndexOf(placeholderPieces, snippedPiece)];
        fallpiece.transform.parent = null;
        fallpiece.SetActive(true);
        StartCoroutine(SetFallPieceKinematicRoutine(fallpiece));
        if (snipCount == placeholderPieces.Length)
        {
            // all of paper has been snipped off
            canvasObject.SetActive(false);
        }
    }

    private void PlaceFingerprint()
    {
        if (!hasPlacedAllFingerprints)
        {
            fingerprintPlaceCount++;
            Debug.LogError("PLACE FINGERPRINT");
            // Snip handlers are subscribed only once, when the press count reaches the surface
            // count; hasPlacedAllFingerprints then keeps further presses from counting.
            if (fingerprintPlaceCount == fingerprintPlaceSurfaces.Length)
            {
                Debug.LogError("ALL");
                // all fingerprints have been placed
                hasPlacedAllFingerprints = true;
                for (int i = 0; i < placeholderPieces.Length; i++)
                {
                    placeholderPieces[i].isReady = true;
                    placeholderPieces[i].OnSnipPieceDelegate += OnSnipPaperPiece;
                }
            }
        }
    }

    private IEnumerator SetFallPieceKinematicRoutine(GameObject fallpiece)
    {
        fallpiece.GetComponent<Rigidbody>().useGravity = true;
        yield return new WaitForSeconds(2);
        fallpiece.GetComponent<Rigidbody>().isKinematic = true;
        fallpiece.GetComponent<Autohand.Grabbable>().handType = Autohand.HandType.both;
    }
}
