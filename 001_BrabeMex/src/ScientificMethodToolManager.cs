using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using BrabeMex.Misc;

/// <summary>
/// Runs the handwashing experiment: swab and loop steps fade cultures on the dishes, the incubator
/// fills two dishes with bacteria, and the student's counts are checked before moving on.
/// </summary>
public class ScientificMethodToolManager : MonoBehaviour
{
    public StateManager manager; //surgeryStateManager
    public Incubator incubator;

    public Material swabMat; //need to change swab before the patient id
    public Material inoculation1Mat;
    public Material inoculation2Mat;
    public Material petriDishCulture;

    public GameObject agar1;
    public GameObject agar2;

    public CountdownIf agar1Countdown;
    public CountdownIf agar2Countdown;

    private bool hasHandSanitizer;
    private bool hasHandSoap;
    private bool petriDish1Placed;
    private bool petriDish2Placed;
    private bool incubatorFinished;

    public GameObject afterSoapText;
    public GameObject afterSanitizerText;

    public Collider correctBinCollider;
    public Collider incorrectBinCollider;
    public List<GameObject> bacteriaListBefore;
    public List<GameObject> bacteriaListAfter;

    private int bacteriaGuess1 = 5;
    private int bacteriaGuess2 = 5;
    private float timerCountDown = 3f; //time to return to baseform

    private bool fadeOut;
    private Color clear = new Color(1f, 1f, 1f, 0f);

    private int numBacteria1;
    private int numBacteria2;

    private bool timerResume;


    private void Update()
    {
        //timer is for resetting back to the base position
        if (timerResume)
        {
            // Counts down once and is never reset here, so a second StartTimer call ends on the
            // next frame.
            timerCountDown -= Time.deltaTime;
            if (timerCountDown <= 0)
            {
                Debug.Log("Time up");
                timerResume = false;
                // The bin colliders are turned back on only after the delay.
                correctBinCollider.enabled = true;
                incorrectBinCollider.enabled = true;
            }
        }
    }

    //starting the timer
    public void StartTimer()
    {
        timerResume = true;
    }

    //applying hand sanitizer and removal of hand soap is false
    public void HandSanitized()
    {
        // The two cleanse flags are exclusive; the last product applied decides the second dish.
        hasHandSanitizer = true;
        hasHandSoap = false;

        afterSanitizerText.SetActive(true);
        afterSoapText.SetActive(false);
        LabReport.Instance.AddWithTimeStamp("Student treated their hand with sanitizer");

    }

    //applying hand soap and sanitizer set to false
    public void HandSoaped()
    {
        hasHandSoap = true;
        hasHandSanitizer = false;

        afterSanitizerText.SetActive(false);
        afterSoapText.SetActive(true);
        LabReport.Instance.AddWithTimeStamp("Student treated their hand with soap");
    }

    //Setting petri dish to true value when placed
    public void PetriDish1Place()
    {
        petriDish1Placed = true;
    }

    //Setting petri dish to true value when placed
    public void PetriDish2Place()
    {
        petriDish2Placed = true;
    }

    //Setting petri dish to false value when removed
    public void PetriDish1Remove()
    {
        petriDish1Placed = false;
        // Both remove handlers check for completion, so the dishes can come out in either order.
        RemovePetriDishes();
    }

    //Setting petri dish to false value when removed
    public void PetriDish2Remove()
    {
        petriDish2Placed = false;
        RemovePetriDishes();
    }

    //chose random safe bacteria and unsafe bacteria and add them to the petri dish
    private void SetRandomBacteria()
    {
        // The first dish always uses CleanseType.None, as the baseline before washing.
        int numObjectsActivated = 0;
        CleanseType hand1 = CleanseType.None;
        numBacteria1 = RandomNumOfBacterial(hand1);
        Debug.Log("Num Bacteria 1: " + numBacteria1);

        //added all the bacteria into the petri dish
        if (numBacteria1 == bacteriaListBefore.Count)
        {
            for (int i = 0; i < bacteriaListBefore.Count; i++)
            {
                bacteriaListBefore[i].SetActive(true);

            }
        }
        else
        {
            // Picks random indices until enough inactive ones are found; this needs the list to
            // hold at least numBacteria1 objects or the loop never ends.
            while (numObjectsActivated < numBacteria1)
            {
                int i = UnityEngine.Random.Range(0, bacteriaListBefore.Count);

                if (!bacteriaListBefore[i].activeSelf)
                {
                    bacteriaListBefore[i].SetActive(true);
                    numObjectsActivated++;
                }
            }
        }

        int numObjectsActivatedAfter = 0;
        CleanseType hand2 = CleanseType.None;
        if (hasHandSanitizer)
        {
            hand2 = CleanseType.Sanitizer;
            Debug.Log("Clease Type: Sanitizer");

        }
        else if (hasHandSoap)
        {
            hand2 = CleanseType.Soap;
            Debug.Log("Clease Type: Soap");

        }
        else
        {
            hand2 = CleanseType.None;
            Debug.Log("Clease Type: None");

        }

        numBacteria2 = Math.Min(RandomNumOfBacterial(hand2), numBacteria1);
        Debug.Log("Num Bacteria 2: " + numBacteria2);

        while (numObjectsActivatedAfter < numBacteria2)
        {
            // Indexes both lists with the same j, so bacteriaListAfter must not be longer than
            // bacteriaListBefore and its entries pair up by index.
            int j = UnityEngine.Random.Range(0, bacteriaListAfter.Count);

            // The second dish can only show bacteria that also grew on the first, so numBacteria2
            // must not exceed numBacteria1 or this loop never finishes; with the ranges below,
            // sanitizer and soap give at most 4 and 3, against at least 4 before.
            if (!bacteriaListAfter[j].activeSelf && bacteriaListBefore[j].activeSelf)
            {
                bacteriaListAfter[j].SetActive(true);
                numObjectsActivatedAfter++;
            }
        }
        // Set here, so later CheckPetriDishes calls do not reseed the dishes.
        incubatorFinished = true;
    }

    //check that agar is placed on the warmers - place has the petri dish
    public void CheckPetriDishes()
    {
        if (!incubatorFinished)
        {
            incubator.StartCycle();
            Debug.Log("Start Incubator");
            SetRandomBacteria();
            agar1.GetComponent<Renderer>().material = petriDishCulture;
            agar2.GetComponent<Renderer>().material = petriDishCulture;
        }
    }

    //check that both petri dishes are removed
    public void RemovePetriDishes()
    {
        // Only advances from state 28 and after incubation, whichever dish was removed last.
        if (!petriDish1Placed && !petriDish2Placed && manager.GetState == 28 && incubatorFinished)
        {
            manager.Next();
        }
    }

    //the safety of random bacteria is based on the cleaning type
    public int RandomNumOfBacterial(CleanseType cleanseType)
    {
        switch (cleanseType)
        {
            case CleanseType.None:
                // Random.Range with ints excludes the upper bound, giving 1 to 4: one value in
                // four returns 4, the rest 5.
                int randomNumberBasic = UnityEngine.Random.Range(1, 5);
                if (randomNumberBasic <= 1) //25% chance
                {
                    return 4; //"4"
                }
                else //75%
                {
                    return 5; //"5"
                }
            case CleanseType.Soap:
                // Gives 1 to 8: 1 returns 3, 2 returns 1, 3 to 8 return 2, that is 12.5%, 12.5%
                // and 75%.
                int randomNumberSoap = UnityEngine.Random.Range(1, 9);
                if (randomNumberSoap <= 2) //25% chance
                {
                    if (randomNumberSoap == 2) // 12.5 % -> 1
                    {
                        return 1; //"1"
                    }
                    else //12.5%
                    {
                        return 3; //"3"
                    }
                }
                else // 75%
                {
                    return 2; //"2"
                }
            case CleanseType.Sanitizer:
                int randomNumberSan = UnityEngine.Random.Range(1, 5);
                if (randomNumberSan <= 1) //25% chance
                {
                    return 3; //"3"
                }
                else //50% + 25% = 75%
                {
                    return 4; //"4"
                }
            default:

                Debug.LogError("Unsupported CleanseType");
                break;
        }

        // Reached only for an unsupported cleanse type.
        return 0;
    }


    //first guess by student about there  #
    public void Guess1(TextMeshProUGUI option)
    {
        Debug.Log("Guess 1: " + option.text);
        // Throws if the option text is not a whole number.
        bacteriaGuess1 = int.Parse(option.text);
    }

    // second guess by student after cleaning process
    public void Guess2(TextMeshProUGUI option)
    {
        Debug.Log("Guess 2: " + option.text);
        bacteriaGuess2 = int.Parse(option.text);
    }

    //calculates that the number of sage bacteria after cleaning is correct
    public void CalculateBacterialDiversity()
    {
        if (bacteriaGuess1 == numBacteria1 && bacteriaGuess2 == numBacteria2)
        {
            manager.Next();
        }

    }

    //trigger enter to activate when collided with the swabs or petri dish to create the correct bacteria cultures on the dish
    private void OnTriggerEnter(Collider other)
    {

        if (gameObject.IsTaggedAs("Swab"))
        {
            // Each tag is paired with the one state that takes it, so touching a dish at any other
            // step does nothing.
            if ((other.gameObject.IsTaggedAs("agar1") && manager.GetState == 8) || (other.gameObject.IsTaggedAs("agar2") && manager.GetState == 21))
            {
                fadeOut = true;
            }
        }
        if (gameObject.IsTaggedAs("Inoculation Loop"))
        {
            if ((other.gameObject.IsTaggedAs("swab_agar1") && manager.GetState == 10) || (other.gameObject.IsTaggedAs("inoculation1_agar1") && manager.GetState == 12) || (other.gameObject.IsTaggedAs("swab_agar2") && manager.GetState == 23) || (other.gameObject.IsTaggedAs("inoculation1_agar2") && manager.GetState == 25))
            {
                fadeOut = true;
            }
        }
    }

    /*trigger stay that occurse once the objects collide and this executes as the swab culture/inoculation removes
    the old culture and replaces it.
    */
    private void OnTriggerStay(Collider other)
    {
        if (fadeOut)
        {
            bool execute = false;
            float completedExecutionAmount = 0f;

            if (gameObject.IsTaggedAs("Swab"))
            {
                if ((other.gameObject.IsTaggedAs("agar1") && manager.GetState == 8) || (other.gameObject.IsTaggedAs("agar2") && manager.GetState == 21))
                {
                    execute = true;
                    // GetCurrentPercentage drives the fade: at 0 the culture is opaque white, at 1
                    // it is fully transparent.
                    completedExecutionAmount = manager.GetState == 8 ? agar1Countdown.GetCurrentPercentage : agar2Countdown.GetCurrentPercentage;
                }
            }
            if (gameObject.IsTaggedAs("Inoculation Loop"))
            {
                if ((other.gameObject.IsTaggedAs("swab_agar1") && manager.GetState == 10) || (other.gameObject.IsTaggedAs("inoculation1_agar1") && manager.GetState == 12) || (other.gameObject.IsTaggedAs("swab_agar2") && manager.GetState == 23) || (other.gameObject.IsTaggedAs("inoculation1_agar2") && manager.GetState == 25))
                {
                    execute = true;
                    completedExecutionAmount = manager.GetState == 10 || manager.GetState == 12 ? agar1Countdown.GetCurrentPercentage : agar2Countdown.GetCurrentPercentage;
                }
            }

            if (execute)
            {
                // Lerp towards clear by 1 minus the percentage; for example 0.25 gives alpha 0.75.
                Color newColor = Color.Lerp(Color.white, clear, 1f - completedExecutionAmount);
                other.GetComponent<Renderer>().material.color = newColor;
                if (newColor.a <= 0)
                {
                    fadeOut = false;
                }
            }
        }
    }

    public enum CleanseType
    {
        None,
        Soap,
        Sanitizer
    }
}
