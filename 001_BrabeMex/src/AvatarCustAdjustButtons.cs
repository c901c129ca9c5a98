/*
 * Moves one avatar DNA value up or down a fixed number of even steps between minValue and
 * maxValue, and shows its position as a fraction from 0 to 1 with two decimals. Every press first
 * re-reads the live value from the preview avatar and snaps it to the step grid, so changes made
 * elsewhere are picked up before the step is applied.
 */
using UnityEngine;

using TMPro;
using System.Collections;
using System.Collections.Generic;
using UMA;

public class AvatarCustAdjustButtons : VXRLCallbacks
{
    public AvatarConstants.DNAOptions dnaOption;

    public float steps = 20f;
    public float minValue = 0.1f;
    public float maxValue = 0.95f;

    /// <summary>
    /// Tolerance for float drift, so that a sum landing just above maxValue or just below minValue
    /// still counts as in range.
    /// </summary>
    private float errorAmount = 0.01f;
    private float deltaValue;
    private float dnaValue;
    private float displayValue;

    [SerializeField] private TextMeshProUGUI numberText;

    public AvatarCustomizeController customizeController => VXRLMenu.Other.ExternalReferences.avatarCustomizeController;

    void OnEnable()
    {
        // With the defaults the step is (0.95 - 0.1) / 20 = 0.0425.
        deltaValue = (maxValue - minValue) / steps;

        StartCoroutine(WaitForSettingsInit());
    }

    IEnumerator WaitForSettingsInit()
    {
        // The text is only filled in once the settings manager reports ready, since the value is
        // read from the preview avatar.
        yield return new WaitUntil(() => BrabeMex.Startup.VXRSettingsManager.IsReady);
        UpdateDisplayValue();
        numberText.text = displayValue.ToString("0.00");
    }

    public void OnUp()
    {
        UpdateDisplayValue();

        // At step 19 the value is about 0.9075, and one more step reaches 0.95, which passes; at
        // step 20 the next value would be 0.9925, which is over 0.96 and is refused.
        if (dnaValue + deltaValue > maxValue + errorAmount)
        {
            return;
        }

        dnaValue += deltaValue;
        customizeController.SetDNA(dnaOption.ToString(), dnaValue, false);
        displayValue = CalculateDisplayValue(dnaValue);
        numberText.text = displayValue.ToString("0.00");
    }

    public void OnDown()
    {
        UpdateDisplayValue();

        if (dnaValue - deltaValue < minValue - errorAmount)
        {
            return;
        }

        dnaValue -= deltaValue;
        customizeController.SetDNA(dnaOption.ToString(), dnaValue, false);
        displayValue = CalculateDisplayValue(dnaValue);
        numberText.text = displayValue.ToString("0.00");
    }

    private void UpdateDisplayValue()
    {
        // The DNA is looked up by the enum's name, so each DNAOptions name must be a key in the
        // avatar's DNA dictionary.
        Dictionary<string, DnaSetter> dna = customizeController.previewAvatar.GetDNA((UMAData.UMARecipe)null);

        dnaValue = dna[dnaOption.ToString()].Value;

        float currentStep = (dnaValue - minValue) / deltaValue;

        // A step fraction above 0.2 rounds up, otherwise down: a value of 0.5 gives 9.41 steps,
        // rounds to 10, snaps to 0.525 and shows 0.50.
        currentStep = Mathf.Clamp(currentStep % 1f > 0.2f ? Mathf.Ceil(currentStep) : Mathf.Floor(currentStep), 0f, steps);

        dnaValue = (currentStep * deltaValue) + minValue;

        displayValue = CalculateDisplayValue(dnaValue);
    }

    private float CalculateDisplayValue(float actual)
    {
        // Maps minValue to 0 and maxValue to 1.
        return (actual - minValue) / (maxValue - minValue);
    }
}
