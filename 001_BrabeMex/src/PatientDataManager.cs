/*
 * Lazy singleton that holds the text field currently receiving readings. ChangeReadingInput swaps
 * that field, and KeyPressManager reads it every frame.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;

public class PatientDataManager : MonoBehaviour
{
    public TMP_Text ReadingInput;

    private static PatientDataManager _instance;
    public static PatientDataManager Instance
    {
        get
        {
            // On first access the getter uses an instance already in the scene, or creates a new
            // object that persists across scene loads. A created instance has no ReadingInput
            // until ChangeReadingInput is called.
            if (_instance == null)
            {
                _instance = FindFirstObjectByType<PatientDataManager>();
                if (_instance == null)
                {
                    GameObject singletonObject = new GameObject("Patient Data Manager");
                    _instance = singletonObject.AddComponent<PatientDataManager>();
                    DontDestroyOnLoad(singletonObject);
                }
            }
            return _instance;
        }
    }

    public void ChangeReadingInput(TMP_Text reading)
    {
        ReadingInput = reading;
    }
}
