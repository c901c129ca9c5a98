/*
 * Replaces the whole-blood model with separate top and bottom layer models; Centrifuge calls
 * Switch on each placed sample.
 */
using UnityEngine;

public class BloodSample : MonoBehaviour
{
    [SerializeField] private GameObject fullBlood;
    [SerializeField] private GameObject topBlood;
    [SerializeField] private GameObject bottomBlood;

    public void Switch()
    {
        fullBlood.SetActive(false);
        topBlood.SetActive(true);
        bottomBlood.SetActive(true);
    }
}
