/*
 * Keeps references to the animal's body-region trigger handlers and gathers them into one list in
 * Awake. It then switches all of their GameObjects on or off together. Start turns every one off,
 * so the triggers stay inactive until EnableAll is called, either from code or from the inspector
 * button.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class AnimalTriggers : MonoBehaviour
{
    public TriggerHandler handUnderNeck;
    public TriggerHandler handUnderAbdomen;
    public TriggerHandler poplitealL;
    public TriggerHandler popLitealR;
    public TriggerHandler quadricepL;
    public TriggerHandler quadricepR;
    public TriggerHandler hamstringL;
    public TriggerHandler hamstringR;
    public TriggerHandler flankL;
    public TriggerHandler flankR;
    public TriggerHandler cephalicL;
    public TriggerHandler cephalicR;
    public TriggerHandler submandibularL;
    public TriggerHandler submandibularR;
    public TriggerHandler scruffVein;
    public TriggerHandler axillaryL;
    public TriggerHandler axillaryR;
    public TriggerHandler tricepL;
    public TriggerHandler tricepR;
    public TriggerHandler epaxial;
    public TriggerHandler prescapular;
    public TriggerHandler jugular;
    public TriggerHandler inguinalL;
    public TriggerHandler inguinalR;
    public TriggerHandler sideOfChestMuscleL;
    public TriggerHandler sideOfChestMuscleR;
    public TriggerHandler sideOfBellyMuscleL;
    public TriggerHandler sideOfBellyMuscleR;
    public TriggerHandler earL;
    public TriggerHandler earR;
    public TriggerHandler rectum;

    /// <summary>
    /// Filled in Awake from the fields above. Every field must be assigned, because DisableAll and
    /// EnableAll reach each entry's gameObject.
    /// </summary>
    private List<TriggerHandler> allTriggers = new();

    private void Awake()
    {
        allTriggers = new List<TriggerHandler>
        {
            handUnderNeck, handUnderAbdomen, poplitealL, popLitealR,
            quadricepL, quadricepR, hamstringL, hamstringR,
            flankL, flankR, cephalicL, cephalicR,
            submandibularL, submandibularR, scruffVein,
            axillaryL, axillaryR, tricepL, tricepR,
            sideOfChestMuscleL, sideOfChestMuscleR,
            sideOfBellyMuscleL, sideOfBellyMuscleR, epaxial,
            jugular, prescapular, rectum, inguinalL, inguinalR,
            earL, earR
        };
    }

    /// <summary>
    /// The NaughtyAttributes Button attribute shows this method as a button in the inspector.
    /// </summary>
    [Button]
    public void DisableAll()
    {
        foreach (TriggerHandler trigger in allTriggers)
        {
            trigger.gameObject.SetActive(false);
        }
    }

    [Button]
    public void EnableAll()
    {
        foreach (TriggerHandler trigger in allTriggers)
        {
            trigger.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Awake has already filled allTriggers by the time this switches every trigger off.
    /// </summary>
    private void Start()
    {
        DisableAll();
    }
}
