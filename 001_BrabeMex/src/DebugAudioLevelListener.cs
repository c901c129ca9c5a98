/*
 * Each frame, shows the Photon Voice recorder's current average amplitude as text.
 */
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;

public class DebugAudioLevelListener : MonoBehaviour
{
    [SerializeField] private TMP_Text text;
    [SerializeField] private Recorder voice;

    void Update()
    {
        text.text = "Level: " + voice.LevelMeter.CurrentAvgAmp.ToString();
    }
}
