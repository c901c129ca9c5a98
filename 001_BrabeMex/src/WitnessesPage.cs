/*
 * When the page spawns, each testimony gets random text and is hidden. Each call to
 * ActivateIndexedTestimony then shows the next one in list order and hides the empty label.
 */
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;

public class WitnessesPage : MonoBehaviourPun, ISpawnableTabletPage
{
    [SerializeField] private List<WitnessTestimony> testimonies;
    [SerializeField] private GameObject emptyLabelObject;
    
    /// <summary>
    /// The position of the next testimony to show. With 3 testimonies, the fourth call does
    /// nothing.
    /// </summary>
    private int testimonyIndex;
    
    public int witnessTestimonyCount => testimonies.Count;
    
    public void InitializeOnSpawn()
    {
        InitializeAndSetRandomTextInTestimonies();
    }

    public void ActivateIndexedTestimony()
    {
        Debug.LogError("TEST");

        if (testimonyIndex < testimonies.Count)
        {
            Debug.LogError("ACTIVATE TESTIMONY " + testimonies[testimonyIndex]);
            testimonies[testimonyIndex].gameObject.SetActive(true);
            testimonyIndex++;
            emptyLabelObject.SetActive(false);
        }
    }

    private void InitializeAndSetRandomTextInTestimonies()
    {
        for (int i = 0; i < witnessTestimonyCount; i++)
        {
            testimonies[i].InitializeAndSetRandomText();
            testimonies[i].gameObject.SetActive(false);
            
        }
    }
    public void OnPageOpen()
    {
    }

    public void OnPageClose()
    {

    }
}
