/*
 * On startup, unless the account was already asked about the microphone, waits for the account
 * instance, then 2 seconds more, and requests microphone permission if the platform needs it and
 * it is missing.
 */
using Estrada;
using System.Collections;
using UnityEngine;
using BrabeMex.Startup;
using Microphone = Estrada.Microphone;

public class InitializeMicrophone : MonoBehaviour
{
    void Awake()
    {
        // The account may not exist yet here; the coroutine waits for it.
        if (VXRAccount.Instance && VXRAccount.Instance.WasAskedAboutMic) return;
        StartCoroutine(HandlePermission());
    }

    private IEnumerator HandlePermission()
    {
        while (!VXRAccount.Instance) yield return null;
        // wait for app settings
        yield return new WaitForSeconds(2f);

        if (Microphone.RequiresPermission() && !Microphone.HasPermission()) yield return Microphone.RequestPermission();
        Microphone.HasPermission();
    }
}
