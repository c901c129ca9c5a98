using NaughtyAttributes;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using TelegramSystem;
using UnityEngine;
using UnityEngine.UI;

public class EquationGenerator : MonoBehaviour, ILazyTelegram
{
    /// <summary>
    /// SINGLE EQUATION REFERENCE
    /// </summary>
    public Equation equationBase;

    /// <summary>
    /// TEXT REFERENCE
    /// </summary>
    public GameObject countText; //For checking count of balls

    /// <summary>
    /// COLLECTION OF ALL EQUATIONS
    /// </summary>
    public int currentIndex = -1;
    public List<Equation> equations;

    /// <summary>
    /// COLLECTION OF ALL TYPES OF EQUATIONS TO CREATE
    /// </summary>
    public List<EquationCollection> collections;

    /// <summary>
    /// REFERENCE FOR CHECKING AND SETTING THINGS
    /// </summary>
    public List<GameObject> spawnedObjects;

    /// <summary>
    /// REFERENCE TO MAIN AND OTHER COMPONENTS
    /// </summary>
    public AlgebraScale scale;
    public AlgebraScaleSettings settings;
    public UserObjectSpawner spawner;
    public ObjectSpawnerMenu menu;
    public Transform equationHolder;

    /// <summary>
    /// TRANSFORMS FOR SPAWNING EQUATIONS ACCORDING TO LOCATION
    /// </summary>
    public BoxCollider leftSpawn;
    public BoxCollider rightSpawn;
    public Transform leftScale;
    public Transform rightScale;

     /// <summary>
     /// UI BUTTONS
     /// </summary>
    public Button submitButton;
    public Button newEquationButton;
    public Button prevButton;
    public Button nextButton;
    public Toggle simpleToggle;

    /// <summary>
    /// UI TEXT
    /// </summary>
    public TextMeshProUGUI correct, incorrect;
    public TextMeshProUGUI[] objectLabels;
    public TextMeshProUGUI[] unitLabels;

    /// <summary>
    /// Max X and Z distance when spawning many items
    /// </summary>
    public float maxX, maxZ;

    /// <summary>
    /// Equation mode or simple mode
    /// </summary>
    public bool simpleMode;
    private bool spawnTerms;

    private PhotonView pView;
    // Start is called before the first frame update
    void Start()
    {
        pView = GetComponent<PhotonView>();
    }

    // Update is called once per frame
    void Update()
    {
        if (equations.Count > 0)
        {
            // Terms are spawned only after the scale has finished animating to its target scale,
            // within 0.001.
            if (Mathf.Abs(scale.toScale - scale.transform.localScale.x) < 0.001f && spawnTerms)
            {
                spawnTerms = false;
                SpawnTerms(equations[currentIndex].leftSide, leftSpawn.transform, true);
                SpawnTerms(equations[currentIndex].rightSide, rightSpawn.transform, false);
            }
        }
    }

    public void LazyRegister()
    {
        // Handlers are registered with the PhotonView, so pView must be set in Start before
        // registration runs.
        Telegram.Register("GenerateEquation", pView, GenerateEquation);
        Telegram.Register("AddNewEquation", pView, new System.Action<int[]>(AddNewEquation));
        Telegram.Register("SetNewEquation", pView, new System.Action<int>(SetNewEquation));
        Telegram.Register("DisableEquation", pView, DisableEquation);
        Telegram.Register("DestroyObjects", pView, DestroyObjects);
        Telegram.Register("UpdateValue", pView, new System.Action<int>(UpdateValue));
        Telegram.Register("SubmitValue", pView, SubmitValue);
        Telegram.Register("ToggleSimpleMode", pView, new System.Action<bool>(ToggleSimpleMode));
        Telegram.Register("StartSpawn", pView, StartSpawn);
    }

    /// <summary>
    /// Clears the scale and asks the master client to generate a new equation
    /// </summary>
    [Button]
    public void GenerateEquationRPC()
    {
        // Clears the scale locally and sends DisableEquation to everyone before the master builds
        // the next equation.
        DestroyObjects();
        pView.SendTelegram("GenerateEquation", RpcTarget.MasterClient);
    }

    /// <summary>
    /// Generates a new equation using a random template, serializes it, and sends it to the other clients. This should only be run by the master client
    /// </summary>
    public void GenerateEquation()
    {
        Equation equation = Instantiate(equationBase, equationHolder);

        System.Random random = new System.Random();
        // The upper bound is exclusive, so any collection may be chosen and a single
        // collection list always gives index 0.
        int index = random.Next(0, collections.Count);
        EquationCollection collection = collections[index];

        bool generationSuccessful = false;
        // Retries until generation succeeds; a collection that can never succeed would loop
        // forever on the master.
        while (!generationSuccessful)
        {
            //Keep trying to make object if it fails (extra mystery spawning, no average spawns, etc)
            generationSuccessful = equation.Generate(collection.cloneList(), collection.cloneList(), collection, simpleMode);
        }
        equations.Add(equation);

        //Serialize and send equation to clients
        int[] array = equation.SerializeIntArray(index);
        // Buffered so players who join later also receive every equation, in the same order,
        // keeping indices aligned.
        pView.SendTelegram("AddNewEquation", RpcTarget.OthersBuffered, array);

        int newIndex = equations.Count - 1;
        // The master sets its own current equation through its telegram, since AddNewEquation goes
        // only to others.
        pView.SendTelegram("SetNewEquation", RpcTarget.MasterClient, newIndex);

        pView.SendTelegram("StartSpawn", RpcTarget.MasterClient);
    }

    /// <summary>
    /// Called by everyone else to synchronize new equation
    /// </summary>
    /// <param name="array"></param>
    public void AddNewEquation(int[] array)
    {
        Equation equation = Instantiate(equationBase, equationHolder);
        EquationCollection collection = collections[array[0]];
        equation.DeserializeIntArray(array, collection);

        equations.Add(equation);
        // Receivers always jump to the newest equation.
        SetNewEquation(equations.Count - 1);
    }

    /// <summary>
    /// Updates equation to show and does things with UI if necessary
    /// </summary>
    public void SetNewEquation(int currentIndex_)
    {
        if (equations.Count > 0 && currentIndex_ >= 0)
        {
            this.currentIndex = currentIndex_;
            Equation equation = equations[currentIndex];
            equation.gameObject.SetActive(true);
            equation.SetEquationString(simpleMode);          
            // Pushes the collection's weight limit and unit into the settings UI so every client
            // shows the same configuration.
            settings.maxWeightSlider.value = equation.collection.maxWeight;
            settings.unitDropdown.value = equation.collection.unitIndex;

            prevButton.gameObject.SetActive(currentIndex != 0);
            nextButton.gameObject.SetActive(currentIndex != equations.Count - 1);
            // A new equation can only be requested from the last equation in the list.
            newEquationButton.gameObject.SetActive(currentIndex == equations.Count - 1);
            submitButton.gameObject.SetActive(true);
            simpleToggle.gameObject.SetActive(true);

            // A solved equation keeps its submit disabled and shows the correct answer count.
            submitButton.interactable = !equation.correct;
            correct.gameObject.SetActive(equation.correct);
            incorrect.gameObject.SetActive(!equation.correct && equation.submitted);
            if (equation.correct)
                equation.UpdateValue(equation.correctNum);

            ChangeObjectLabels();
        }
    }

    public void ChangeObjectLabels()
    {
        Equation eq = equations[currentIndex];
        if (!simpleMode)
        {
            //Hide and turn on labels with correct params
            List<AlgebraScaleObject> objectTypes = eq.GetObjectTypes();
            for (int i = 0; i < objectLabels.Length; i++)
            {
                if (i < objectTypes.Count)
                {
                    objectLabels[i].gameObject.SetActive(true);
                    objectLabels[i].text = $"{objectTypes[i].objectName}:";

                    int convertedValue = eq.GetCorrectObjectMass(eq.collection.unit, objectTypes[i]);
                    unitLabels[i].text = $"{convertedValue.ToString()} {eq.collection.unit.ToString()}";
                }
                else
                {
                    objectLabels[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            for (int i = 0; i < objectLabels.Length; i++)
            {
                objectLabels[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Spawns terms on scale
    /// </summary>
    public void SpawnTerms(List<Term> terms, Transform spawnPoint, bool onLeft)
    {
        //Don't spawn mystery terms unless equation is completed
        List<Term> validTerms = new List<Term>();
        foreach (Term term in terms)
        {
            // The mystery term is placed on the scale only after the equation is solved, since the
            // student must find it.
            if (equations[currentIndex].correct || !term.mystery)
            {
                validTerms.Add(term);
            }
        }

        // Items are laid out in a near-square grid. Example: 5 terms give xCount 3, rows of 3 and
        // 2.
        int xCount = Mathf.CeilToInt(Mathf.Sqrt(validTerms.Count));
        Vector3 middlePosition = spawnPoint.localPosition;
        for (int i = 0; i < xCount; i++)
        {
            // Last row holds the leftover terms; it may be zero or negative, and then no items are
            // spawned for it.
            int zCount = Mathf.Min(xCount, validTerms.Count - (i * xCount));
            for(int j = 0; j < zCount; j++)
            {
                if (xCount > 1) //more than 1 item, in a grid
                {
                    // Spreads items across the range from +max to -max in each axis, offset from
                    // the spawn point's original position.
                    float x = middlePosition.x + (maxX - ((i + 1) * maxX * 2 / (xCount)));
                    float z = middlePosition.z + (maxZ - ((j + 1) * maxZ * 2 / (zCount)));

                    Vector3 localPos = new Vector3(x, middlePosition.y, z);
                    // The spawn point is moved for each item and restored after the loop.
                    spawnPoint.localPosition = localPos;
                }
                else //only 1 item, at the center (reset position)
                {
                    spawnPoint.localPosition = middlePosition;
                }
                
                spawner.Spawn(validTerms[(i * xCount) + j].obj, spawnPoint, true, pView.ViewID, onLeft, validTerms[(i * xCount) + j].coefficient);
            }
        }

        //reset
        spawnPoint.localPosition = middlePosition;
    }

    /// <summary>
    /// Destroy gameobjects on scale
    /// </summary>
    public void DestroyObjects()
    {
        while(spawnedObjects.Count > 0)
        {
            // Removes each object from the list before destroying it so the loop always shrinks
            // and ends.
            GameObject obj = spawnedObjects[0];
            spawnedObjects.Remove(obj);
            spawner.DestroySpawned(obj, true);
        }
        scale.ResetScale();

        //Reset equation text and current value
        pView.SendTelegram("DisableEquation", RpcTarget.AllBuffered);   
    }

    /// <summary>
    /// Called by all to drop items and reset text
    /// </summary>
    public void DisableEquation()
    {
        // Guards against no equations; a currentIndex of -1 would still fail here.
        if (equations.Count > 0 && currentIndex < equations.Count)
        {
            equations[currentIndex].gameObject.SetActive(false);
        }
        spawnedObjects.Clear();
    }

    /// <summary>
    /// Get current number of correct items on scale
    /// </summary>
    public void GetCurrentNumber(AlgebraScaleArm arm)
    {
        if (currentIndex < equations.Count && !equations[currentIndex].correct && arm.isLeftArm == equations[currentIndex].onLeftArm)
        {
            // Counts only student-placed objects of the answer type, excluding the
            // generator-spawned term objects.
            List<AlgebraScaleObject> correctObjects = arm.GetObjectsOnScale.FindAll(x => x.objectName == equations[currentIndex].correctObj.objectName && !spawnedObjects.Contains(x.gameObject));
            pView.SendTelegram("UpdateValue", RpcTarget.AllBuffered, correctObjects.Count);
        }
    }

    public void UpdateValue(int value)
    {
        equations[currentIndex].UpdateValue(value);
    }

    /// <summary>
    /// Submit current value onto equation
    /// </summary>
    public void SubmitValueRPC()
    {
        pView.SendTelegram("SubmitValue", RpcTarget.AllBuffered);
    }

    /// <summary>
    /// Submit current value onto equation
    /// </summary>
    public void SubmitValue()
    {
        equations[currentIndex].submitted = true;
        // The answer is correct only when the counted objects exactly equal the hidden
        // coefficient.
        equations[currentIndex].correct = equations[currentIndex].currentNum == equations[currentIndex].correctNum;
        submitButton.interactable = !equations[currentIndex].correct;

        correct.gameObject.SetActive(equations[currentIndex].correct);
        incorrect.gameObject.SetActive(!equations[currentIndex].correct);
    }

    /// <summary>
    /// Go to next prev or next index
    /// </summary>
    public void ChangeIndex(int changeIndex)
    {
        DestroyObjects();
        // Buffered so late joiners replay the navigation; relies on the caller to stay within
        // bounds.
        pView.SendTelegram("SetNewEquation", RpcTarget.AllBuffered, currentIndex + changeIndex);
        // Terms for the newly shown equation spawn once the scale has settled.
        spawnTerms = true;
    }

    public void ToggleSimpleModeRPC()
    {
        // Sends the inverse of the toggle's current state so all clients change together.
        pView.SendTelegram("ToggleSimpleMode", RpcTarget.AllBuffered, !simpleToggle.isOn);
    }

    public void ToggleSimpleMode(bool simpleMode_)
    {
        Debug.Log(simpleMode_);

        simpleToggle.isOn = simpleMode_;
        simpleMode = simpleMode_;
        // Throws if no equation exists yet, since currentIndex is then -1.
        equations[currentIndex].SetEquationString(simpleMode);
        ChangeObjectLabels();
    }

    public void StartSpawnRPC()
    {
        pView.SendTelegram("StartSpawn", RpcTarget.MasterClient);
    }

    public void StartSpawn()
    {
        // Only sets a flag; spawning happens in Update once the scale is at rest.
        spawnTerms = true;
    }

    /// <summary>
    /// Access transforms
    /// </summary>
    public Transform GetSpawnParent(bool onLeft)
    {
        if (onLeft)
            return leftScale;
        else
            return rightScale;
    }

    public BoxCollider GetSpawnCube(bool onLeft)
    {
        if (onLeft)
            return leftSpawn;
        else
            return rightSpawn;
    }

}
