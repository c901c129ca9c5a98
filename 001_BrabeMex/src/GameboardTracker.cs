/*
 * Runs a dragon laser puzzle as a fixed chain of steps. EnableBoardGrabbables opens the board, and
 * after that each ActivateXLaser step only runs if the step before it succeeded. Each step lights
 * a laser and makes the matching dragon emissive. The three bools hold the shared progress.
 * CompleteBoard fires the statue and panel animations and onComplete only when all three bools are
 * set. Dragons placed on the place points are made emissive and have their Grabbable disabled so
 * they stay in place.
 */
using UnityEngine;
using Autohand;
using UnityEngine.Events;
public class GameboardTracker : MonoBehaviour
{
    [SerializeField] public bool BoardEnabled = false;

    [SerializeField] private GameObject InitialLaser;
    [SerializeField] private GameObject InitialDragon;
    [SerializeField] private GameObject[] Lasers;
    [SerializeField] private GameObject[] GrabbableDragons;
    [SerializeField] private GameObject DragonStatue;
    [SerializeField] private GameObject DragonStatueLaser;
    [SerializeField] private GameObject StatuePanel;
    [SerializeField] private GameObject StatuePanelText;
    [SerializeField] private GameObject StaticDragon;
    [SerializeField] private PlacePoint[] placePoints;
    [SerializeField] private Material DragonEmissiveMaterial;
    [SerializeField] private AudioSource LaserAudio;

    [SerializeField] private GameObject eyeCatch;


    public UnityEvent onComplete;

    private bool laserOneActivated;
    private bool laserTwoActivated;
    private bool laserThreeActivated;

    public void ActivateFirstLaser()
    {
        // Nothing happens here until EnableBoardGrabbables has set BoardEnabled.
        if(BoardEnabled == true)
        {
            LaserAudio.Play();
            StaticDragon.GetComponent<MeshRenderer>().material = DragonEmissiveMaterial;
            Lasers[0].SetActive(true);
            laserOneActivated = true;
        }
    }

    public void ActivateSecondLaser()
    {
        if(laserOneActivated)
        {
            LaserAudio.Play();
            // Expects the first place point to hold an object; disabling its Grabbable stops it
            // from being grabbed again once its laser is lit.
            placePoints[0].GetPlacedObject().GetComponent<MeshRenderer>().material = DragonEmissiveMaterial;
            placePoints[0].GetPlacedObject().GetComponent<Grabbable>().enabled = false;
            Lasers[1].SetActive(true);
            laserTwoActivated = true;
        }
    }

    public void ActivateThirdLaser()
    {
        if(laserTwoActivated)
        {
            placePoints[1].GetPlacedObject().GetComponent<MeshRenderer>().material = DragonEmissiveMaterial;
            placePoints[1].GetPlacedObject().GetComponent<Grabbable>().enabled = false;
            Lasers[2].SetActive(true);
            laserThreeActivated = true;
        }
    }

    public void CompleteBoard()
    {
        // No flag is cleared here, so every call after completion fires the animation triggers and
        // onComplete again.
        if(laserOneActivated && laserTwoActivated && laserThreeActivated)
        {
            StatuePanel.GetComponent<Animator>().SetTrigger("Complete");
            DragonStatue.GetComponent<Animator>().SetTrigger("Complete");

            onComplete?.Invoke();
        }
    }

    public void EnableBoardGrabbables()
    {
        BoardEnabled = true;
        StatuePanelText.SetActive(true);
        InitialLaser.SetActive(true);
        InitialDragon.GetComponent<MeshRenderer>().material = DragonEmissiveMaterial;

        foreach (GameObject grabbable in GrabbableDragons)
        {
            grabbable.GetComponent<Grabbable>().enabled = true;
        }

        eyeCatch.SetActive(true);
        // Plays every particle system under the eye-catch, including ones on nested children.
        foreach(ParticleSystem particle in eyeCatch.GetComponentsInChildren<ParticleSystem>())
        {
            particle.Play();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Hides the eye-catch effect once an object tagged Player enters this trigger.
        if (eyeCatch != null && other.tag == "Player")
        {
            eyeCatch.SetActive(false);
        }
    }
}
