using UnityEngine;
using TMPro;
using UnityEngine.UI;
using VXR;

/// <summary>
/// Letters from the coderotors are appended to the text box. The code is accepted only when the box
/// holds the exact text.
/// </summary>
public class FialkaTracker : MonoBehaviour
{
    [SerializeField] GameObject completeUI;
    [SerializeField] ParticleSystemManager particles;
    [SerializeField] TextMeshProUGUI textBox; //textbox that will display the result of student interaction with our coderotors
    [SerializeField] Animator animator;
    [SerializeField] AudioSource audio;
    [SerializeField] HintManager hintManager;
    [SerializeField] GameObject question1;

    //when the textbox displays the correct text, enable all of the relevant assets
    public void ExperienceComplete()
    {
        // Exact, case-sensitive match. On success the text is replaced, so a second call fails
        // unless the code is typed again.
        if (textBox.text == "SECRETCODE")
        {
            audio.Play();
            animator.SetTrigger("move");
            textBox.text = VXRLTranslationHandler.Translate(new VXRLTranslation("stride_cold_war_transcribing").WithFallbackText("TRANSCRIBING..."));
            hintManager.UpdateHint();
        }
    }

    //functions to add letters when we press the relevant controls on the coderotors
    public void AddS()
    {
        // The length check runs before appending, so the box can hold 11 letters. The next press
        // clears it and starts over with that letter.
        CheckTextbox();
        textBox.text = textBox.text + "S";
    }
    public void AddE()
    {
        CheckTextbox();
        textBox.text = textBox.text + "E";
    }
    public void AddC()
    {
        CheckTextbox();
        textBox.text = textBox.text + "C";
    }
    public void AddR()
    {
        CheckTextbox();
        textBox.text = textBox.text + "R";
    }
    public void AddT()
    {
        CheckTextbox();
        textBox.text = textBox.text + "T";
    }
    public void AddO()
    {
        CheckTextbox();
        textBox.text = textBox.text + "O";
    }
    public void AddD()
    {
        CheckTextbox();
        textBox.text = textBox.text + "D";
    }

    //if we are over the character limit, clear out the blank textbox
    void CheckTextbox()
    {
        if (textBox.text.Length > 10)
        {
            textBox.text = "";
        }
    }
    //deletes the character at the end of the textbox when we press delete on the coderotors
    public void Delete()
    {
        // Guard for an empty box, so Substring never gets a negative length.
        if (textBox.text.Length > 0)
        {
            textBox.text = textBox.text.Substring(0, textBox.text.Length - 1);
        }
    }
    //when the machine is turned off after getting the puzzle correct then display the complete UI, turn off the particles, and enable the quiz question
    public void TurnMachineOff()
    {
        // This does not check that the code was solved; callers decide when turning the machine
        // off is allowed.
        audio.Stop();
        particles.Correct();
        textBox.text = "ROSENBERGS";
        completeUI.SetActive(true);
        question1.SetActive(true);
    }
}
