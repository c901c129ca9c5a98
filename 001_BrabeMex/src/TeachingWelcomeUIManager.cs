/*
 * Steps the welcome screen through its pages in a fixed order: prefix, then surname, then grade,
 * then subject. Each method hides the page before it, shows the next one and plays the page-turn
 * sound. None of them checks which page is currently showing.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class TeachingWelcomeUIManager : MonoBehaviour
{
    [SerializeField] private GameObject prefixPageParent;
    [SerializeField] private GameObject surnamePageParent;
    [SerializeField] private GameObject gradePageParent;
    [SerializeField] private GameObject subjectPageParent;
    [SerializeField] private AudioSource turnPageAudioSource;

    private void OpenSurnamePage()
    {
        prefixPageParent.SetActive(false);
        surnamePageParent.SetActive(true);
        turnPageAudioSource.Play();
    }

    private void OpenGradePage()
    {
        surnamePageParent.SetActive(false);
        gradePageParent.SetActive(true);
        turnPageAudioSource.Play();
    }

    private void OpenSubjectPage()
    {
        gradePageParent.SetActive(false);
        subjectPageParent.SetActive(true);
        turnPageAudioSource.Play();
    }
}
