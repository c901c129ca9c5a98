/*
 * Drives a thermometer display. StartTakingTemp runs a looping routine that shows one, two, then
 * three dots half a second apart, until StopTakingTemp stops it and fires the stop event.
 * SetTemperature stores a reading and writes it in monospace with one decimal, so 101.26 shows as
 * 101.3.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class VetThermometer : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro temperatureText;
    private float temperature;
    private Coroutine takingTempRoutine;
    private bool takingTemp = false;
    public UnityEvent onStartTakingTemp;
    public UnityEvent onStopTakingTemp;

    public float Temperature => temperature;

    public void SetTemperature(float newTemp)
    {
        temperature = newTemp;
        temperatureText.text = "<mspace=3>" + temperature.ToString("F1");
    }

    public float RandomTemperature()
    {
        return Random.Range(98f, 105f);
    }

    public void SetRandomTemperature()
    {
        SetTemperature(RandomTemperature());
    }

    IEnumerator TakingTempRoutine()
    {
        // Set before the first yield, so StartTakingTemp's guard already sees it when
        // StartCoroutine returns.
        takingTemp = true;
        onStartTakingTemp?.Invoke();
        while(true)
        {
            for (int i = 1; i <= 3; ++i)
            {
                temperatureText.text = string.Concat(Enumerable.Repeat(".", i));
                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    public void StopTakingTemp()
    {
        // Stops every coroutine on this component, which ends the dot loop.
        StopAllCoroutines();
        takingTemp = false;
        onStopTakingTemp?.Invoke();
    }

    public void StartTakingTemp()
    {
        if (takingTemp) return;
        StartCoroutine(TakingTempRoutine());
    }
}
