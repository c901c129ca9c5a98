/*
 * Defines an editor-made asset that lists what a finished diagram must hold: a letter type for
 * each of five letter slots, a piece type for the middle photon slot, an arrow rule for each of
 * the four corners, and optional middle-arrow and gluon-slot rules. The optional fields only show
 * in the Inspector while their toggle is on, and corner rules are fetched by slot name through
 * GetArrowRequirement.
 */
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "FeynmanChallenge", menuName = "ScriptableObjects/FeynmanChallenge")]
public class FeynmanChallenge : ScriptableObject
{
    [Header("Diagram Info")]
    [ShowAssetPreview(64, 64)]
    public Sprite challengeDiagramSprite;
    public string challengeName;
    public int descriptionIndex;
    public string descriptionKey;


    [Header("Letter Slot Requirements")]
    public FeynmanLetterTypes requiredTopLeftLetter;
    public FeynmanLetterTypes requiredTopRightLetter;
    public FeynmanLetterTypes requiredBottomLeftLetter;
    public FeynmanLetterTypes requiredBottomRightLetter;
    public FeynmanLetterTypes requiredMiddleLetter;

    [Header("Photon Slot")]
    public FeynmanPieceTypes requiredMiddleSquiggle;

    [Header("Arrow Requirements")]
    public ArrowRequirement topLeftArrow;
    public ArrowRequirement topRightArrow;
    public ArrowRequirement bottomLeftArrow;
    public ArrowRequirement bottomRightArrow;

    [Header("Middle Slot Arrow (if required)")]
    public bool requiresMiddleArrow; // If true, enables middle slot logic
    [ShowIf("requiresMiddleArrow")] public MiddleArrowDirection middleArrowDirection; // Either Left or Right

    [Header("Gluon Slot (Optional)")]
    public bool shouldUseGluonSpiral; // if true, use gluon spiral
    [ShowIf("shouldUseGluonSpiral")] public FeynmanLetterTypes requiredGluonSlotLetter;

    [System.Serializable]
    public class ArrowRequirement
    {
        public bool shouldBeFilled; // Should this arrow slot be filled
        [ShowIf("shouldBeFilled")] public ArrowPieceType requiredPieceType; // What should go in it
        /// <summary>
        /// Shown only when the required piece is SmallArrow; since SmallArrow is the enum's first
        /// value, a fresh requirement shows this toggle before any type is picked.
        /// </summary>
        [ShowIf("RequiresDirectionCheck")] public bool shouldFaceSquiggle;  // If arrow, should it face the squiggle?

        private bool RequiresDirectionCheck => requiredPieceType == ArrowPieceType.SmallArrow;
    }

    /// <summary>
    /// Slot names must match exactly and are case-sensitive; any other string, the middle slot
    /// included, returns null, so callers need a null check.
    /// </summary>
    public ArrowRequirement GetArrowRequirement(string slotName)
    {
        return slotName switch
        {
            "TopLeft" => topLeftArrow,
            "TopRight" => topRightArrow,
            "BottomLeft" => bottomLeftArrow,
            "BottomRight" => bottomRightArrow,
            _ => null
        };
    }

    public enum ArrowPieceType
    {
        SmallArrow,
        PhotonSquiggle
    }

    public enum MiddleArrowDirection
    {
        Left,
        Right
    }
}
