/*
 * Each frame, shows one of two subtitle background and box pairs, based on the progress the linked
 * TimeSlider reports, and hides the other pair.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;
using UnityEngine.Playables;

public class AudioSubtitleManager : MonoBehaviour
{
    [SerializeField] private TimeSlider timeSlider;
    [SerializeField] private GameObject SubtitleBackground1;
    [SerializeField] private GameObject SubtitleBox1;
    [SerializeField] private GameObject SubtitleBackground2;
    [SerializeField] private GameObject SubtitleBox2;



    void Update()
    {
        // The comparison is strict: at a progress of exactly 33 the first pair stays visible, and
        // only values above it switch to the second pair.
        if (timeSlider.GetCurrentProgress() > 33f)
        {
            SubtitleBackground2.SetActive(true);
            SubtitleBox2.SetActive(true);
            SubtitleBackground1.SetActive(false);
            SubtitleBox1.SetActive(false);
        }
        else
        {
            SubtitleBackground1.SetActive(true);
            SubtitleBox1.SetActive(true);
            SubtitleBackground2.SetActive(false);
            SubtitleBox2.SetActive(false);
        }
    }

}
