using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


//the respiratoryu Xray machine logic
public class XrayMachine : MonoBehaviour
{
    [SerializeField]
    //screen interaction
    TMP_Text screen;
    [SerializeField]
    //the xray image
    GameObject lightBoxImage;
    [SerializeField]
    Image check;

    //coroutine
    IEnumerator Cycle()
    {
        // The film appears only after the 5 second wait.
        screen.text = "Running ..";

        //waits 5 seconds
        yield return new WaitForSeconds(5);

        //calls and displays xray film

        lightBoxImage.SetActive(true);
        //displays complete
        screen.text = ("Complete");
    }

    
    //trigger the start of the machine from the machine logic
    public void StartCycle()
    {
        // Started by name, so renaming Cycle breaks this only at runtime. Each call starts another
        // run.
        StartCoroutine("Cycle");
    }
}
