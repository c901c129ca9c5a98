/*
 * Checks the player's chosen victim and killer against two names set in the inspector, then plays
 * out the verdict. Pressing confirm reads the visible text of both dropdowns, swaps to the
 * confirmation page and starts a coroutine that reveals each result after a row of dots. Only when
 * both names match does it play the correct sound, show the victory text and reveal the
 * lesson-select desktop icon. Otherwise the retry button is shown and the incorrect-answer text is
 * displayed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmSuspectsApp : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI explanationText;

    [SerializeField] private TextMeshProUGUI confirmationVictimLabel;
    [SerializeField] private TextMeshProUGUI confirmationKillerLabel;

    [SerializeField] private TMP_Dropdown victimDropdown;
    [SerializeField] private TMP_Dropdown killerDropdown;

    [SerializeField] private Button confirmButton;
    [SerializeField] private GameObject retryButton;

    [SerializeField] private GameObject lessonSelectDesktopIcon;

    [SerializeField] private GameObject selectSuspectsPage;
    [SerializeField] private GameObject confirmationPage;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip correctSound;
    [SerializeField] private AudioClip incorrectSound;

    private string selectedVictimName;
    private string selectedKillerName;

    [SerializeField] private string correctVictimName;
    [SerializeField] private string correctKillerName;
    /// <summary>
    /// Assigned in Start, so any inspector value is replaced; the one instance is yielded again and
    /// again.
    /// </summary>
    [SerializeField] private WaitForSeconds matchDelay;

    private void Start() {
        confirmButton.onClick.AddListener(ClickConfirmButton);

        matchDelay = new WaitForSeconds(0.7f);
    }

    private void ClickConfirmButton() {
        // The option text, not the index, is what gets compared, so dropdown labels must equal the
        // configured correct names exactly.
        selectedVictimName = victimDropdown.options[victimDropdown.value].text;
        selectedKillerName = killerDropdown.options[killerDropdown.value].text;

        selectSuspectsPage.SetActive(false);
        confirmationPage.SetActive(true);

        // The explanation is cleared each round so an earlier verdict does not stay on screen
        // while the dots play.
        explanationText.text = "";
        confirmationVictimLabel.text = selectedVictimName;
        confirmationKillerLabel.text = selectedKillerName;

        StartCoroutine(ConfirmationMatchingCoroutine());
    }

    private IEnumerator ConfirmationMatchingCoroutine() {
        bool victimCorrect = false;
        bool killerCorrect = false;

        float victimCertaintyPercentage;
        string victimMatchText;

        // Equals here is a case-sensitive ordinal comparison.
        if (selectedVictimName.Equals(correctVictimName)) {
            victimCertaintyPercentage = 99.93f;
            victimCorrect = true;
            victimMatchText = $" <color=green>MATCH ({victimCertaintyPercentage}% Certain)";
        }
        else {
            // The int overload of Random.Range excludes its upper bound, so a wrong pick reports a
            // whole number from 20 to 36 percent.
            victimCertaintyPercentage = Random.Range(20, 37);
            victimMatchText = $" <color=red>UNLIKELY MATCH  ({victimCertaintyPercentage}% Certain)";
            // Retry shows as soon as either name is wrong, before any dots are revealed.
            retryButton.SetActive(true);
        }

        float killerCertaintyPercentage;
        string killerMatchText;

        if (selectedKillerName.Equals(correctKillerName)) {
            killerCertaintyPercentage = 98.67f;
            killerCorrect = true;
            killerMatchText = $" <color=green>MATCH ({killerCertaintyPercentage}% Certain)";
        }
        else {
            killerCertaintyPercentage = Random.Range(20, 37);
            killerMatchText = $" <color=red>UNLIKELY MATCH ({killerCertaintyPercentage}% Certain)";
            retryButton.SetActive(true);
        }

        // Each label gets five dots 0.7 seconds apart and then its verdict, which makes six waits
        // per label, so the killer result appears about 4.2 s after the victim's and 8.4 s after
        // confirm.
        yield return matchDelay;
        confirmationVictimLabel.text += ".";
        yield return matchDelay;
        confirmationVictimLabel.text += ".";
        yield return matchDelay;
        confirmationVictimLabel.text += ".";
        yield return matchDelay;
        confirmationVictimLabel.text += ".";
        yield return matchDelay;
        confirmationVictimLabel.text += ".";
        yield return matchDelay;
        confirmationVictimLabel.text += victimMatchText;

        yield return matchDelay;
        confirmationKillerLabel.text += ".";
        yield return matchDelay;
        confirmationKillerLabel.text += ".";
        yield return matchDelay;
        confirmationKillerLabel.text += ".";
        yield return matchDelay;
        confirmationKillerLabel.text += ".";
        yield return matchDelay;
        confirmationKillerLabel.text += ".";
        yield return matchDelay;
        confirmationKillerLabel.text += killerMatchText;

        // A mismatch in either name alone takes the incorrect branch.
        if (victimCorrect && killerCorrect) {
            audioSource.PlayOneShot(correctSound);
            explanationText.text = victoryExplanation;
            lessonSelectDesktopIcon.SetActive(true);
        }
        else {
            audioSource.PlayOneShot(incorrectSound);
            explanationText.text = incorrectAnswerExplanation;
        }
    }

    private string incorrectAnswerExplanation = "<color=yellow>One of your selections is unlikely to be true. Make sure you take a good look at the fingerprints on the evidence and try again.</color>";
    private string victoryExplanation = "<color=blue>Congratulations investigator!</color> You have now completed your training and solved your first case. Feel free to continue practicing lessons or return to the crime scene to explore.";
    
}
