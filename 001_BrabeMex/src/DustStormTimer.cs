/*
 * On start, shows the dust storm and plays its sound. After waitTime seconds it reveals the
 * teleporter, stops the sound and hides the storm.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DustStormTimer : MonoBehaviour
{
    [SerializeField] private GameObject DustStorm;
    [SerializeField] private float waitTime;
    [SerializeField] private GameObject teleporter;
    [SerializeField] private AudioSource audioSource;
    // Start is called before the first frame update
    void Start()
    {
        StartDustStorm();
        audioSource.Play();
    }

    public void StartDustStorm()
    {
        StartCoroutine(StormTimer(waitTime));
    }

    private IEnumerator StormTimer(float waitTime)
    {
        DustStorm.SetActive(true);

        // WaitForSeconds counts scaled time, so a Time.timeScale of zero pauses the countdown.
        yield return new WaitForSeconds(waitTime);

        teleporter.SetActive(true);
        audioSource.Stop();

        DustStorm.SetActive(false);
    }

}
