/*
 * Writes a target Transform's position, and optionally a rotation, into TextMeshPro labels every
 * frame using rich-text colour tags. Update first makes sure the three translated pitch, yaw and
 * roll labels are cached for the selected language. It then reads world or local position
 * according to localSpace and formats it to DecimalPoints places. The angle text comes from
 * AngleTransformReference when set, otherwise from the target.
 */
using TMPro;
using UnityEngine;
using NaughtyAttributes;
using SELSABEXCallbacks = VXRLCallbacks;
using SELSABEXTranslationHandler = VXRLTranslationHandler;

public class CoordinateDisplayer : SELSABEXCallbacks
{
    public Transform targetTransform;
    public TextMeshPro coordinatesText;
    public TextMeshPro anglesText;

    [Header("Use this to get the angle of a different object separate from this one.")]
    public Transform AngleTransformReference;
    public bool localSpace;

    [Range(1, 5)]
    public int DecimalPoints = 1; // To adjust the decimal precision (number of decimal places)

    /// <summary>
    /// Static, so every CoordinateDisplayer shares one set of labels, and the first instance to
    /// notice a language change refreshes them for all.
    /// </summary>
    private static string pitchString;
    private static string yawString;
    private static string rollString;
    private static string language;

    void Update()
    {
        // Short circuit evaluation will happen so only one .Translate hit per language change at worst.
        if (SELSABEXTranslationHandler.SelectedLanguage != language)
        {
            // Clearing the labels makes the checks below fetch them again in the new language.
            pitchString = null;
            yawString = null;
            rollString = null;

            language = SELSABEXTranslationHandler.SelectedLanguage;
        }
        // If Translate returns an empty string, the label is requested again on the next frame.
        if (string.IsNullOrEmpty(pitchString))
        {
            pitchString = SELSABEXTranslationHandler.Translate("common_rotation_pitch");
        }
        if (string.IsNullOrEmpty(yawString))
        {
            yawString = SELSABEXTranslationHandler.Translate("common_rotation_yaw");
        }
        if (string.IsNullOrEmpty(rollString))
        {
            rollString = SELSABEXTranslationHandler.Translate("common_rotation_roll");
        }

        if (targetTransform != null && coordinatesText != null)
        {   
            Vector3 currentPosition = Vector3.zero;
            if (!localSpace)
            {
                currentPosition = targetTransform.position;
            }
            else
            {
                currentPosition = targetTransform.localPosition;
            }

            // Format the coordinates with the chosen number of decimal places 
            string xCoord = currentPosition.x.ToString("F" + DecimalPoints.ToString());
            // With DecimalPoints 2 the format is "F2", so an x of 3.14159 shows as 3.14.
            string yCoord = currentPosition.y.ToString("F" + DecimalPoints.ToString());
            string zCoord = currentPosition.z.ToString("F" + DecimalPoints.ToString());

            // Update the text with color and position
            coordinatesText.text = $"<color=red>X: {xCoord}\n<color=green>Y: {yCoord}\n<color=blue>Z: {zCoord}";


            // The angle label is optional; the position text has already been written by this
            // point.
            if (!anglesText) { return; }

            Vector3 rotation;
            // This is always the world rotation, whatever localSpace says.
            if (AngleTransformReference)
            {
                rotation = AngleTransformReference.rotation.eulerAngles;
            }
            else
            {
                rotation = targetTransform.rotation.eulerAngles;
            }


            // Format Pitch, Yaw, and Roll as whole numbers
            string pitch = rotation.x.ToString("F0");
            // Unity euler angles lie in 0–360, so a tilt of -10 degrees shows as 350.
            string yaw = rotation.y.ToString("F0");
            string roll = rotation.z.ToString("F0");
             
            // Update the pitch-yaw-roll text with color and rotation 
            anglesText.text = $"<color=yellow>{pitchString}: {pitch}\n<color=orange>{yawString}: {yaw}\n<color=purple>{rollString}: {roll}";
        }
    }

}
