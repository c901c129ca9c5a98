/*
 * Relabels a graph's axis numbers by stepping through a fixed multiplier sequence that wraps at
 * either end. Each step writes the multiplier label and sets every axis label to its one-based
 * position times the multiplier. Values above 99 get the smaller font.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GraphNumberAdjuster : MonoBehaviour
{
    public List<TextMeshProUGUI> verticalNumbers;
    public List<TextMeshProUGUI> horizontalNumbers;
    public Button increaseButton;
    public Button decreaseButton;
    public TextMeshProUGUI graphMultiplierTextObj;

    private int currentMultiplierIndex;
    /// <summary>
    /// currentMultiplierIndex starts at 0 (multiplier 1), but the labels are written only after a
    /// button method runs.
    /// </summary>
    private int[] graphMultiplier = new int[] { 1, 2, 5, 10, 20, 50, 100 };
    private int minFont = 15;
    private int maxFont = 20;

    public void IncreaseNumberedValues()
    {
        // Past the last entry the index wraps to 0, so the next step after 100 is 1.
        // DecreaseNumberedValues mirrors this and steps from 1 to 100.
        if (currentMultiplierIndex >= graphMultiplier.Length - 1)
        {
            currentMultiplierIndex = 0;
        }
        else
        {
            currentMultiplierIndex++;
        }
        SetGraphNumbers();
    }

    public void DecreaseNumberedValues()
    {
        if (currentMultiplierIndex <= 0)
        {
            currentMultiplierIndex = graphMultiplier.Length - 1;
        }
        else
        {
            currentMultiplierIndex--;
        }
        SetGraphNumbers();
    }

    void SetGraphNumbers()
    {
        graphMultiplierTextObj.text = graphMultiplier[currentMultiplierIndex].ToString();

        for (int i = 0; i < verticalNumbers.Count; i++)
        {
            // With multiplier 20, the fifth label (i = 4) shows 100 and gets minFont, while the
            // fourth shows 80 at maxFont.
            int value = (i + 1) * graphMultiplier[currentMultiplierIndex];
            verticalNumbers[i].fontSize = SetFontSize(value);
            verticalNumbers[i].text = value.ToString();
        }

        for (int i = 0; i < horizontalNumbers.Count; i++)
        {
            int value = (i + 1) * graphMultiplier[currentMultiplierIndex];
            horizontalNumbers[i].fontSize = SetFontSize(value);
            horizontalNumbers[i].text = value.ToString();
        }
    }

    // Smaller font for numbers with three or more digits
    int SetFontSize(int num)
    {
        if (num > 99)
            return minFont;
        return maxFont;
    }
}
