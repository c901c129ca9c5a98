/*
 * Sums the masses of bodies entering and leaving the scale and eases the shown weight toward that
 * sum.
 */
using TMPro;
using UnityEngine;

public class WeighingScale : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI weightText;

    private float currentWeight = 0;
    private float toWeight = 0;

    public void EnterScale(Rigidbody body)
    {
        toWeight += body.mass;
    }

    public void ExitScale(Rigidbody body)
    {
        toWeight -= body.mass;
    }

    public string GetWeightText()
    {
        return currentWeight.ToString("F1");
    }

    private void Update()
    {
        if (toWeight == currentWeight) return; 
        // Moves a quarter of the remaining gap each frame. Going from 0 toward 20, currentWeight
        // becomes 5, then 8.75, then 11.56.
        currentWeight = Mathf.Lerp(currentWeight, toWeight, 0.25f);
        weightText.text = GetWeightText();
    }
}
