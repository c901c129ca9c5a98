/*
 * Asset, made from the editor menu, that holds the tips, witnesses and case-info tablet page
 * prefabs.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CrimeScene", menuName = "ScriptableObjects/CrimeScene")]
public class CrimeSceneSO : ScriptableObject
{
    [Header("Tablet Things")]
    public GameObject tipsPagePrefab;
    public GameObject witnessesPagePrefab;
    public GameObject caseInfoPagePrefab;
}
