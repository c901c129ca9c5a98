/*
 * Sets up one breed display from a breed asset at Start. It fills up to three fact labels and the
 * name label, applies the breed's material and scales the model. VerifyIfPlaced removes placed
 * facts that sit at a different height from their place point.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreedStation : MonoBehaviour
{
    public AgricultureBarnAnimalBreed breed;
    public MonoCondition condition;
    public GameObject model;
    public SkinnedMeshRenderer rend;
    public DalmebexPlacePoint namePlacePoint;

    public List<DalmebexPlacePoint> factPlacePoints = new List<DalmebexPlacePoint>();
    public BreedFact[] factObjects;
    public BreedFact nameObject;

    void Awake()
    {
        condition = GetComponent<MonoCondition>();
    }

    void Start()
    {
        // Always runs three times, so factObjects needs at least three entries. For a breed with
        // two facts, entries 0 and 1 are translated and shown, and entry 2 is hidden.
        for (int i = 0; i < 3; i++)
        {
            if (i >= breed.uniqueFactTranslations.Length)
            {
                factObjects[i].gameObject.SetActive(false);
                continue;
            }

            factObjects[i].Translate(breed.uniqueFactTranslations[i]);
            factObjects[i].gameObject.SetActive(true);
        }

        nameObject.Translate(breed.nameTranslation);

        rend.sharedMaterial = breed.matVariation;

        // Multiplies the current scale, so a prefab scale of 1 with breed.scale 0.8 ends at 0.8.
        model.transform.localScale = model.transform.localScale * breed.scale;
    }

    public void VerifyIfPlaced()
    {
        foreach (DalmebexPlacePoint item in factPlacePoints)
        {
            // Uses an exact float comparison. Any height difference between the place point and
            // the placed object, however small, removes it.
            if (item.GetIsPlaced && item.transform.position.y != item.GetPlacedObject.transform.position.y)
            {
                item.Remove(false);
            }
        }
    }
}
