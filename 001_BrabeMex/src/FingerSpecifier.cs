/*
 * Combines a hand and a finger set in the inspector into one SpecificFingerType value, so a single
 * enum can name any of the ten fingers.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Autohand;

public class FingerSpecifier : MonoBehaviour
{
    public enum WhichHand 
    {
      Left, Right  
    }

    public enum FingerType
    {
        Thumb, Index, Middle, Ring, Pinky
    }

    public enum SpecificFingerType
    {
        /// <summary>
        /// NA is listed first, so it is value 0, the default for an unset field of this type.
        /// </summary>
        NA, LeftThumb, LeftIndex, LeftMiddle, LeftRing, LeftPinky,
        RightThumb, RightIndex, RightMiddle, RightRing, RightPinky
    }

    public WhichHand whichHand;
    public FingerType fingerType;

    /// <summary>
    /// Left + Ring gives LeftRing and Right + Thumb gives RightThumb. Any whichHand other than Left
    /// takes the right-hand branch.
    /// </summary>
    public SpecificFingerType GetSpecificFingerType()
    {
        if (whichHand == WhichHand.Left)
        {
            switch (fingerType)
            {
                case FingerType.Thumb: return SpecificFingerType.LeftThumb;
                case FingerType.Index: return SpecificFingerType.LeftIndex;
                case FingerType.Middle: return SpecificFingerType.LeftMiddle;
                case FingerType.Ring: return SpecificFingerType.LeftRing;
                case FingerType.Pinky: return SpecificFingerType.LeftPinky;
            }
        }
        else
        {
            switch (fingerType)
            {
                case FingerType.Thumb: return SpecificFingerType.RightThumb;
                case FingerType.Index: return SpecificFingerType.RightIndex;
                case FingerType.Middle: return SpecificFingerType.RightMiddle;
                case FingerType.Ring: return SpecificFingerType.RightRing;
                case FingerType.Pinky: return SpecificFingerType.RightPinky;
            }
        }

        // Reached only when fingerType holds a value outside the five named members, such as an
        // integer cast to the enum.
        return SpecificFingerType.NA;
    }
}
