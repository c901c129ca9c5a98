using UnityEngine;
using Autohand;
namespace VXR{
/// <summary>
/// Colours a spotlight by the name of the object placed on this PlacePoint; the name Green also
/// solves the puzzle.
/// </summary>
public class ChangeSpotlightColors : MonoBehaviour
{
    [SerializeField] Light spotlight;

    PlacePoint placePoint;
    [SerializeField] Animator animator;
    [SerializeField] AudioSource audioSource;
    [SerializeField] HintManager hintManager;
    [SerializeField] GameObject novelNote;

    void Start()
    {
        placePoint = GetComponent<PlacePoint>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    public void TurnOnLight()
    {
       spotlight.gameObject.SetActive(true);
    }

    public void TurnOffLight()
    {
        spotlight.gameObject.SetActive(false);
    }

    /// <summary>
    /// Change the color of the spotlight based on name of the object placed onto the plane.
    /// </summary>

    public void ChangeColor()
    {
       
        // Using .materials creates a copy of the renderer's material, so only the placed object
        // glows.
        placePoint.GetPlacedObject().GetComponent<MeshRenderer>().materials[0].EnableKeyword("_EMISSION");
        
        //Get name of the object that was placed
        string objectName = placePoint.GetPlacedObject().name;
        
       
        
        //Based on the name of the object placed, set the light to that color
        if(objectName == "Green")
        {
            // Only Green opens the animator, plays audio, moves the hint on and reveals the note,
            // and it does so every time it is placed.
            spotlight.color = Color.green;
            animator.SetTrigger("open");
            audioSource.Play();
            hintManager.UpdateHint();
            novelNote.SetActive(true);

        }

        if (objectName == "White")
        {
            spotlight.color = Color.white;
        }

        if (objectName == "Blue")
        {
            spotlight.color = Color.blue;
        }

        if (objectName == "Red")
        {
            spotlight.color = Color.red;
        }

        if (objectName == "Yellow")
        {
            spotlight.color = Color.yellow;
        }

    }

    public void DisableEmission()
    {
        // Must run while the object is still placed, or GetPlacedObject may return nothing.
        placePoint.GetPlacedObject().GetComponent<MeshRenderer>().materials[0].DisableKeyword("_EMISSION");
    }
}
}
