using TMPro;
using UnityEngine;

/// <summary>
/// Links a card object to its disease data and its displayed label.
/// </summary>
public class CardDiseaseData : MonoBehaviour // Attach card to gameobject
{
    public DiseaseData data;

    public TextMeshProUGUI cardText;
  
}
