/*
 * Supplies what a scanner shows for an object. When an AlgebraPiece is assigned, the values come
 * from that piece; otherwise they come from the serialized fallback fields. GetScanned unlocks the
 * piece type in the reveal registry and vibrates the first hand holding the object.
 */
using Autohand;
using UnityEngine;

[DisallowMultipleComponent]
public class AlgebraScannable : MonoBehaviour
{
    [Header("Optional Source (recommended for AlgebraPiece objects)")]
    [SerializeField] private AlgebraPiece pieceSource;

    [Header("Fallback Display (used when no pieceSource)")]
    [SerializeField] private int displayTitleIndex;
    [SerializeField] private string displayTitleKey;
    [SerializeField] private int displayCapability;

    [HideInInspector] public bool isBeingScanned = false;

    private Grabbable grabbable;
    private void Awake()
    {
        grabbable = GetComponent<Grabbable>();
    }

    public bool UsesCapability => pieceSource != null;
    public string TitleKey => pieceSource != null ? pieceSource.LatestTranslationKey : displayTitleKey;
    public int Capability => pieceSource != null ? pieceSource.Capability : displayCapability;
    /// <summary>
    /// False when there is no piece source, since the fallback has no inverted state.
    /// </summary>
    public bool Inverted => pieceSource != null && pieceSource.LatestPieceInverted;

    public void GetScanned()
    {
        if (pieceSource != null)
        {
            AlgebraPieceRevealRegistry.Unlock(pieceSource.pieceType);
        }

        // IsHeld is checked first so GetHeldBy()[0] is only indexed while something holds the
        // object.
        if (grabbable.IsHeld() && grabbable.GetHeldBy()[0])
        {
            grabbable.GetHeldBy()[0].PlayHapticVibration(0.5f, 0.5f);
        }
    }
}
