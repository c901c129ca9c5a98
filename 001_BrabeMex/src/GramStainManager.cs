/*
 * Runs a Gram stain exercise. UI callbacks choose which smear is being studied and record the
 * student's color, shape, arrangement and classification picks. AnalyzeResult compares those picks
 * with fixed answers for the chosen smear. On a match it resets the picks and advances the
 * StateManager; otherwise it shows a wrong-answer object. SignalSelectionDropdown tints each
 * pick's image green or red. SwapTexture steps the slide's textures from the gram-positive set to
 * the gram-negative set to the patient set, and CheckRunoff gates a step on a runoff flag.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;
using UnityEngine.PlayerLoop;
using BrabeMex.Microscope;
using TMPro.Examples;

public class GramStainManager : MonoBehaviour
{
    public StateManager manager; //surgeryStateManager
    public Microscope microscope;
    public SnappableToMicroscope snappable;

    public Texture2D gramPositiveTexture4x;
    public Texture2D gramPositiveTexture10x;
    public Texture2D gramPositiveTexture40x;
    public Texture2D gramNegativeTexture4x;
    public Texture2D gramNegativeTexture10x;
    public Texture2D gramNegativeTexture40x;
    public Texture2D patientTexture4x;
    public Texture2D patientTexture10x;
    public Texture2D patientTexture40x;

    public GameObject wrongAnswer;
    public GameObject runoffNotClear;
    public MonoFlag runoffClear;
    public MonoFlag runoffCorrect;


    //UI Selection for hightlighting
    public Image GramPositiveColorSelection;
    public Image GramPositiveShapeSelection;
    public Image GramPositiveArrangementSelection;
    public Image GramNegativeColorSelection;
    public Image GramNegativeShapeSelection;
    public Image GramNegativeArrangementSelection;
    public Image PatientColorSelection;
    public Image PatientSelectionShapeSelection;
    public Image PatientSelectionArrangementSelection;
    public Image PatientSelectionClassificationSelection;

    /// <summary>
    /// Current picks, matched by exact, case-sensitive string equality against the option text; a
    /// field the student never touches keeps its start value here, and ResetGuesses restores these
    /// same values.
    /// </summary>
    private string colorGuess = "Purple";
    private string shapeGuess = "Coccus";
    private string arrangementGuess = "Single cells";
    private string classificationGuess = "Gram-positive";

    //amswers for scientist
    private string gramPositiveColor = "Purple";
    /// <summary>
    /// Expected answers; a UI label that differs by a space, a hyphen or letter case from these
    /// strings can never be judged correct.
    /// </summary>
    private string gramPositiveShape = "Coccus";
    private string gramPositiveArrangement = "Staphylo- (clusters)";

    private string gramNegativeColor = "Pink";
    private string gramNegativeShape = "Bacillus";
    private string gramNegativeArrangement = "Single cells";

    private string patientColor = "Purple";
    private string patientShape = "Bacillus";
    private string patientArrangement = "Single cells";

    /// <summary>
    /// Only the patient smear checks a classification; the positive and negative smears ignore
    /// classificationGuess entirely.
    /// </summary>
    private string patientClassification = "Gram-positive";

    /// <summary>
    /// At most one of these is true after SmearSelection. All are false until a recognized smear
    /// name arrives, and in that state AnalyzeResult always shows wrongAnswer and no image is
    /// tinted.
    /// </summary>
    private bool pos;
    private bool patient;
    private bool neg;

    //smear seletion button
    public void SmearSelection(string smear)
    {
        // Any other string, including different casing such as "Patient", leaves the previous
        // smear flags unchanged.
        if(smear == "gram-positive")
        {
            pos = true;
            patient = false;
            neg = false;
        }
        else if(smear == "gram-negative")
        {
            pos = false;
            patient = false;
            neg = true;
        }
        else if (smear == "patient")
        {
            pos = false;
            patient = true;
            neg = false;
        }
    }

    //color of dybe selection
    public void ColorGuess(TextMeshProUGUI option)
    {
        // Stores the clicked option's label text, so that label must equal the answer string
        // exactly.
        Debug.Log("Color guess: " + option.text);
        colorGuess = option.text;
    }

    //gram dye shape selection
    public void ShapeGuess(TextMeshProUGUI option)
    {
        Debug.Log("Shape guess: " + option.text);
        shapeGuess = option.text;
    }

    //gram dye arrangement selection
    public void ArrangementGuess(TextMeshProUGUI option)
    {
        Debug.Log("Arrangement guess: " + option.text);
        arrangementGuess = option.text;
    }

    // gram dye classification selection
    public void ClassificationGuess(TextMeshProUGUI option)
    {
        Debug.Log("Classification guess: " + option.text);
        classificationGuess = option.text;
    }

    //resetting the guesses on node to the defaul option displayed
    private void ResetGuesses()
    {
        colorGuess = "Purple";
        shapeGuess = "Coccus";
        arrangementGuess = "Single cells";
        classificationGuess = "Gram-positive";
    }


    //analyze the result
    public void AnalyzeResult()
    {
        // The highlight shows the student's picks, before a correct answer resets them.
        SignalSelectionDropdown();
        // Example: with pos set and the picks Purple, Coccus, "Staphylo- (clusters)", this branch
        // resets the picks and calls manager.Next(). With "Single cells" as the arrangement it
        // falls through to wrongAnswer.
        if (pos && colorGuess == gramPositiveColor && shapeGuess == gramPositiveShape && arrangementGuess == gramPositiveArrangement)
        {

            // Resetting before Next means the next smear starts from the default picks instead of
            // carrying this smear's answers over.
            ResetGuesses();
            manager.Next();
        }
        else if(neg && colorGuess == gramNegativeColor && shapeGuess == gramNegativeShape && arrangementGuess == gramNegativeArrangement)
        {
 
            ResetGuesses();
            manager.Next();
        }
        else if(patient && colorGuess == patientColor && shapeGuess == patientShape && arrangementGuess == patientArrangement && classificationGuess == patientClassification)
        {

            ResetGuesses();
            manager.Next();
        }
        else
        {
            // wrongAnswer is only ever activated in this class, never deactivated.
            wrongAnswer.SetActive(true);
        }
    }

    //swap the tecture on the microscope depening on the guess
    public void SwapTexture()
    {
        // Cycles by comparing the current 4x texture reference: positive becomes negative, and
        // negative becomes patient. When the slide already shows the patient set, or a texture
        // from none of these sets, nothing changes.
        if (snappable.x4 == gramPositiveTexture4x)
        {
            snappable.x4 = gramNegativeTexture4x;
            snappable.x10 = gramNegativeTexture10x;
            snappable.x40 = gramNegativeTexture40x;
            // Called only after all three magnifications are replaced, so the microscope reacts to
            // a complete, consistent set.
            microscope.OnZoomKnob();
        }
        else if (snappable.x4 == gramNegativeTexture4x)
        {
            snappable.x4 = patientTexture4x;
            snappable.x10 = patientTexture10x;
            snappable.x40 = patientTexture40x;
            microscope.OnZoomKnob();
        }
    }

    //check that the runoff is clear before proceeding
    public void CheckRunoff()
    {
        // Only when runoffClear is already true is the step marked correct. Otherwise the
        // not-clear object is shown and runoffCorrect keeps its previous value.
        if (runoffClear.Get())
        {
            runoffCorrect.Set(true);
        }
        else
        {
            runoffNotClear.SetActive(true);
        }
    }

    //highlight the option the student selected
    public void SignalSelectionDropdown()
    {
        // Each block runs only when exactly one smear flag is set. Images belonging to the other
        // smears keep whatever tint they last had.
        if (pos && !patient && !neg)
        {
            // Each field is tinted independently, so a partly right answer shows a mix, for
            // example Purple and Coccus green but a wrong arrangement red.
            if (colorGuess == gramPositiveColor)
            {
                GramPositiveColorSelection.color = Color.green;
            }
            else
            {
                GramPositiveColorSelection.color = Color.red;
            }

            if (shapeGuess == gramPositiveShape)
            {
                GramPositiveShapeSelection.color = Color.green;
            }
            else
            {
                GramPositiveShapeSelection.color = Color.red;
            }

            if (arrangementGuess == gramPositiveArrangement)
            {
                GramPositiveArrangementSelection.color = Color.green;
            }
            else
            {
                GramPositiveArrangementSelection.color = Color.red;
            }
        }

        if(!pos && !patient && neg)
        {
            if (colorGuess == gramNegativeColor)
            {
                GramNegativeColorSelection.color = Color.green;
            }
            else
            {
                GramNegativeColorSelection.color = Color.red;
            }

            if (shapeGuess == gramNegativeShape)
            {
                GramNegativeShapeSelection.color = Color.green;
            }
            else
            {
                GramNegativeShapeSelection.color = Color.red;
            }

            if (arrangementGuess == gramNegativeArrangement)
            {
                GramNegativeArrangementSelection.color = Color.green;
            }
            else
            {
                GramNegativeArrangementSelection.color = Color.red;
            }
        }
        
        if(!pos && patient && !neg)
        {
            if (colorGuess == patientColor)
            {
                PatientColorSelection.color = Color.green;
            }
            else
            {
                PatientColorSelection.color = Color.red;
            }

            if (shapeGuess == patientShape)
            {
                PatientSelectionShapeSelection.color = Color.green;
            }
            else
            {
                PatientSelectionShapeSelection.color = Color.red;
            }

            if (arrangementGuess == patientArrangement)
            {
                PatientSelectionArrangementSelection.color = Color.green;
            }
            else
            {
                PatientSelectionArrangementSelection.color = Color.red;
            }

            // Classification is tinted only for the patient smear, matching the extra check in
            // AnalyzeResult.
            if (classificationGuess == patientClassification)
            {
                PatientSelectionClassificationSelection.color = Color.green;
            }
            else
            {
                PatientSelectionClassificationSelection.color = Color.red;
            }
        }
    }
}
