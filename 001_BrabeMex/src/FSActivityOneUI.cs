/*
 * Builds the checklist for the first fire-safety activity. Each hazard asset reported by the
 * raycastables manager fills the next free entry slot. Removing an entry hands its asset back to
 * the manager so the hazard reappears in the scene. Submit grades the filled entries, raises
 * OnSubmitActivityOne and animates the score and explanation in. ResetPage clears the entries and
 * restores the layout so the activity can run again. correctCount persists between Submit and
 * ResetPage, and Replay reports it through OnReplayActivityOne.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SELSABEXTranslationHandler = VXRLTranslationHandler;
using SELSABEXTranslation = VXRLTranslation;

public class FSActivityOneUI : MonoBehaviour
{
    public delegate void SubmitActivityOneDelegate(int correctCount, int totalCorrectOptions);
    public SubmitActivityOneDelegate OnSubmitActivityOne;
    public SubmitActivityOneDelegate OnReplayActivityOne;

    /// <summary>
    /// Builds each key from the shared prefix plus a per-message suffix and translates it; a value
    /// without a case yields an empty key.
    /// </summary>
    private static class FireSafetyLocalization
    {
        private const string Prefix = "fire_safety_";

        public enum Text
        {
            ActivityOneIncorrectAnswer,
            ActivityOneNoAnswers,
            ActivityOneIncomplete,
            ActivityOneComplete,
            Score
        }

        public static string Translate(Text text)
        {
            return SELSABEXTranslationHandler.Translate(GetKey(text));
        }

        private static string GetKey(Text text)
        {
            return text switch
            {
                Text.ActivityOneIncorrectAnswer => $"{Prefix}activity_one_incorrect_answer",
                Text.ActivityOneNoAnswers => $"{Prefix}activity_one_no_answers",
                Text.ActivityOneIncomplete => $"{Prefix}activity_one_incomplete",
                Text.ActivityOneComplete => $"{Prefix}activity_one_complete",
                Text.Score => $"{Prefix}score",
                _ => string.Empty
            };
        }
    }

    [SerializeField]
    private FSRaycastablesManager raycastablesManager;

    [SerializeField]
    private AudioSource entryDiscardAudioSource;

    [SerializeField]
    private TextMeshProUGUI score;
    [SerializeField]
    private GameObject scoreExplainer;
    [SerializeField]
    private TextMeshProUGUI scoreExplainerText;
    [SerializeField]
    private Button submitButton;
    [SerializeField]
    private Button continueButton;

    [SerializeField]
    private GameObject noEntriesYetText;
    [SerializeField]
    private List<FSRaycastableUIEntry> entries;
    [SerializeField]
    private Transform entriesParent;

    /// <summary>
    /// Filled by Submit and zeroed only by ResetPage, so a second Submit without a ResetPage adds
    /// onto the previous count.
    /// </summary>
    int correctCount;
    int totalCorrectOptions;
    
    private void Start()
    {
        // Example: with six serialized entries the activity expects five correct hazards.
        totalCorrectOptions = entries.Count - 1; //One of them is the "cancel" option, actually.

        continueButton.gameObject.SetActive(false);
    }

    public void AddEntryToList(FSRaycastableSO raycastableSO)
    {
        noEntriesYetText.SetActive(false);

        // Uses the first entry whose IsInitialized is false; when every slot is taken the asset is
        // not listed.
        foreach (FSRaycastableUIEntry entry in entries)
        {
            if (entry.IsInitialized == false)
            {
                entry.InitializeMyself(raycastableSO.icon, raycastableSO.name);
                entry.raycastableSO = raycastableSO;

                Debug.LogError("Set " + entry.raycastableSO);
                // The subscription is removed again in RemoveObjFromList, so an entry reused for a
                // later hazard holds one handler.
                entry.OnRemove += RemoveObjFromList;

                entry.gameObject.SetActive(true);
                return;
            }
        }
    }

    private void RemoveObjFromList(FSRaycastableUIEntry entry)
    {
        entry.OnRemove -= RemoveObjFromList;

        // Lets the manager reactivate the matching hazard object in the scene so it can be picked
        // again.
        raycastablesManager.UnSelectRaycastableAsFireHazard(entry.raycastableSO);

        entry.raycastableSO = null;
        entry.gameObject.SetActive(false);

        entryDiscardAudioSource.Play();
    }

    public void Submit()
    {
        noEntriesYetText.SetActive(false);
        submitButton.gameObject.SetActive(false);

        // Counts correct picks among filled entries and flags any filled entry whose asset is not
        // a correct fire hazard.
        bool gotOneWrong = false;
        foreach (var entry in entries)
        {
            if (entry.IsInitialized)
            {
                if (entry.raycastableSO.correctFireHazard)
                {
                    correctCount++;
                }
                else
                {
                    gotOneWrong = true;
                }

                entry.SetBackgroundForCorrection();
            }
        }

        // Listeners receive the counts before the explanation text and score animations are set
        // up.
        OnSubmitActivityOne?.Invoke(correctCount, totalCorrectOptions);

        // A single wrong pick takes priority: for example, three correct and one wrong shows the
        // incorrect-answer text, not the incomplete one. Without wrong picks, zero correct means
        // nothing was chosen, fewer than totalCorrectOptions is incomplete, and reaching it is
        // complete.
        if (gotOneWrong) {
            scoreExplainerText.text = FireSafetyLocalization.Translate(FireSafetyLocalization.Text.ActivityOneIncorrectAnswer);
        } else if (correctCount == 0) {
            scoreExplainerText.text = FireSafetyLocalization.Translate(FireSafetyLocalization.Text.ActivityOneNoAnswers);
        } else if (correctCount < totalCorrectOptions) {
            scoreExplainerText.text = FireSafetyLocalization.Translate(FireSafetyLocalization.Text.ActivityOneIncomplete);
        } else {
            scoreExplainerText.text = FireSafetyLocalization.Translate(FireSafetyLocalization.Text.ActivityOneComplete);
        }

        // The continue button only appears from four correct picks upward.
        if (correctCount > 3)
        {
            continueButton.gameObject.SetActive(true);
        }

        // Alpha starts at zero so the tween below fades the score from 0 to 1 over half a second,
        // keeping the text's own RGB.
        score.color = new Color(score.color.r, score.color.g, score.color.b, 0f);
        // The score key takes the correct count and the expected total as plain-text arguments.
        score.text = SELSABEXTranslationHandler.Translate("fire_safety_score", SELSABEXTranslation.AsPlainText(correctCount.ToString()), SELSABEXTranslation.AsPlainText(totalCorrectOptions.ToString()));
        score.gameObject.SetActive(true);
        LeanTween.value(score.gameObject, 0, 1f, 0.5f).setOnUpdate((val) =>
        {
            Color c = score.color;
            c.a = val;
            score.color = c;
        });

        //Score UI
        LeanTween.moveLocalX(entriesParent.gameObject, -0.679f, 0.5f).setEaseInOutQuad();
        // The entries slide left over the same half second while the explainer grows from zero
        // scale to 0.901.
        scoreExplainer.transform.localScale = Vector3.zero;
        scoreExplainer.SetActive(true);
        LeanTween.scale(scoreExplainer, new Vector3(.901f, .901f, .901f), .5f).setEaseInOutQuad();
    }

    public void Replay()
    {
        OnReplayActivityOne?.Invoke(correctCount, totalCorrectOptions);
    }

    public void ResetPage()
    {
        foreach (var entry in entries)
        {
            entry.RemoveMyself();
        }

        scoreExplainer.SetActive(false);
        score.gameObject.SetActive(false);

        // Restores the entries container to the position Submit moved it away from.
        entriesParent.transform.localPosition = new Vector3(0f, -0.176f, 0f);
        submitButton.gameObject.SetActive(true);
        noEntriesYetText.gameObject.SetActive(true);

        correctCount = 0;
    }
}
