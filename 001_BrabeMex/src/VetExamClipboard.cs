/*
 * Fills in an exam clipboard. Each Reveal method writes a reading from the scale, the thermometer
 * or a beat or breath counter into its text field. It then starts RevealRoutine, which shows the
 * text one character at a time while a writing sound plays. Start hides all four fields, so
 * nothing shows before its reading is revealed.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class VetExamClipboard : MonoBehaviour
{
    public WeighingScale scale;
    [SerializeField]
    private VetThermometer therm;
    
    public TextMeshProUGUI weightText;
    public TextMeshProUGUI temperatureText;
    public TextMeshProUGUI heartRateText;
    public TextMeshProUGUI respirationRateText;

    [SerializeField] 
    private AudioSource writingSoundSource;

    [SerializeField] private SimpleIntCounter beatsInTime;
    [SerializeField] private SimpleIntCounter breathsInTime;

    [SerializeField] private float timeBetweenCharsAppearing = 0.125f;

    // Start is called before the first frame update
    void Start()
    {
        weightText.maxVisibleCharacters = 0;
        temperatureText.maxVisibleCharacters = 0;
        heartRateText.maxVisibleCharacters = 0;
        respirationRateText.maxVisibleCharacters = 0;
    }

    public void RevealWeight()
    {
        weightText.text = scale.GetWeightText() + " lbs";
        weightText.maxVisibleCharacters = 0;
        weightText.ForceMeshUpdate();
        StartCoroutine(RevealRoutine(weightText));
    }
    
    public void RevealTemperature()
    {
        temperatureText.text = therm.Temperature.ToString("F1") + " °F";
        temperatureText.maxVisibleCharacters = 0;
        StartCoroutine(RevealRoutine(temperatureText));
    }
    
    public void RevealHeartRate()
    {
        // The count is multiplied by 4, e.g. 18 beats gives "18 x 4 = 72 bpm".
        heartRateText.text = $"{beatsInTime.CurrentValue} x 4 = {beatsInTime.CurrentValue * 4} bpm";
        heartRateText.maxVisibleCharacters = 0;
        StartCoroutine(RevealRoutine(heartRateText));
    }
    
    public void RevealRespirationRate()
    {
        respirationRateText.text = $"{breathsInTime.CurrentValue} x 4 = {breathsInTime.CurrentValue * 4} bpm";
        respirationRateText.maxVisibleCharacters = 0;
        respirationRateText.maxVisibleCharacters = 0;
        StartCoroutine(RevealRoutine(respirationRateText));
    }

    /// <summary>
    /// With the default 0.125 s step, an 8-character text such as "72.5 lbs" takes about 1 s, and
    /// the sound stops 0.125 s later. Reveals running at the same time share one AudioSource, so
    /// the first to finish stops the sound for all of them.
    /// </summary>
    IEnumerator RevealRoutine(TextMeshProUGUI tmp)
    {
        float t = 0;
        var charCount = tmp.text.Length;
        writingSoundSource.Play();
        while (tmp.maxVisibleCharacters < charCount)
        {
            tmp.maxVisibleCharacters++;
            t += timeBetweenCharsAppearing;
            yield return new WaitForSeconds(timeBetweenCharsAppearing);
            tmp.ForceMeshUpdate();
        }

        yield return new WaitForSeconds(0.125f);
        writingSoundSource.Stop();
    }
}
