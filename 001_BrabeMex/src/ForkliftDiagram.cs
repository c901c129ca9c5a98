/*
 * Pages through the PartDiagram objects under partDiagramParent. Awake collects them, inactive
 * ones included, and instantiates one PartToggle per diagram under partList. Next, Back and
 * SkipToIndex hide the current diagram and move index. DisplayIndex then shows the new diagram,
 * moves the toggle selection, updates the part display, plays the narration clip and hands the
 * line points to drawnline.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Script that switches between diagrams 
/// </summary>
public class ForkliftDiagram : MonoBehaviour
{
    int index;

    public bool inSpanish;

    public GameObject partDiagramParent;

    PartDiagram[] partDiagrams;

    public DrawnLine drawnline;

    public PartDisplay partDisplay;

    public Transform partList;

    public GameObject template;

    public List<PartToggle> toggles = new List<PartToggle>();

    PartToggle currentPartToggle;

    AudioSource audioSrc;

    public SessionHandler sessionHandler;

    private void Awake()
    {
        audioSrc = GetComponentInParent<AudioSource>();
        index = 0;
        // Passing true includes inactive children, so hidden diagrams are still counted.
        partDiagrams = partDiagramParent.GetComponentsInChildren<PartDiagram>(true);
        GeneratePartList();
    }

    private void OnEnable()
    {
        // The first call has no previous toggle, so it only selects one. Later enables re-show the
        // diagram at the current index.
        DisplayIndex();
    }

    private void OnDisable()
    {
    }

    [Button("Next", EButtonEnableMode.Always)]
    public void Next()
    {
        // Indexes partDiagrams before DisplayIndex's empty check, so Next, Back and SkipToIndex
        // need at least one diagram.
        partDiagrams[index].gameObject.SetActive(false);
        index++;
        // Wraps around: with 5 diagrams, Next from 4 goes to 0 and Back from 0 goes to 4.
        if (index >= partDiagrams.Length)
        {
            index = 0;
        }
        DisplayIndex();
    }

    [Button("Back", EButtonEnableMode.Always)]
    public void Back()
    {
        partDiagrams[index].gameObject.SetActive(false);
        index--;
        if (index < 0)
        {
            index = partDiagrams.Length - 1;
        }
        DisplayIndex();
    }

    public void SkipToIndex(int newIndex)
    {
        partDiagrams[index].gameObject.SetActive(false);
        // No range check, so newIndex must lie between 0 and Length - 1.
        index = newIndex;
        DisplayIndex();
    }

    public void DisplayIndex()
    {
        if (partDiagrams == null || partDiagrams.Length == 0)
        {
            return;
        }

        if (currentPartToggle)
        {
            currentPartToggle.ChangedFrom();
        }

        // toggles[index] assumes the list holds exactly the generated toggles, in diagram order.
        // Entries already in the list before Awake would shift the match.
        currentPartToggle = toggles[index];
        currentPartToggle.Select();

        PartDiagram currentDiagram = partDiagrams[index];
        currentDiagram.gameObject.SetActive(true);

        if (partDisplay != null)
        {
            partDisplay.ChangeDisplay(currentDiagram.PartInformation);
        }

        if (audioSrc != null)
        {
            AudioClip clipToPlay = null;

            // If you want to have two sets of clip/subtitle you can supply them and set in spanish to true.
            // Otherwise the audio will default to the part information's clip
            if (inSpanish && currentDiagram.spanishPart != null && currentDiagram.spanishPart.clip != null)
            {
                clipToPlay = currentDiagram.spanishPart.clip;
            }
            else if (currentDiagram.PartInformation != null)
            {
                clipToPlay = currentDiagram.PartInformation.clip;
            }

            // Stops the previous clip before swapping, so narration never overlaps. When no clip
            // is found, the source stays silent.
            audioSrc.Stop();
            audioSrc.clip = clipToPlay;

            if (audioSrc.clip != null)
            {
                audioSrc.Play();
            }
        }

        if (drawnline != null)
        {
            drawnline.points = currentDiagram.LinePoints;
        }
    }

    public void GeneratePartList()
    {
        for (int i = 0; i < partDiagrams.Length; i++)
        {
            PartToggle toggle = Instantiate(template, partList).GetComponent<PartToggle>();
            // Each toggle stores its own index and a back-reference to this diagram, in the same
            // order as partDiagrams.
            toggle.index = i;
            toggle.diagram = this;
            toggle.gameObject.SetActive(true);

            toggles.Add(toggle);
        }
    }

    public void Mute(bool v)
    {
        if (audioSrc != null)
        {
            // Mute only silences the source, so the clip keeps playing.
            audioSrc.mute = v;
        }
    }
}
