/*
 * Raises correctPlace or incorrectPlace from the verdict the caller passes in, but only when the
 * sibling PlacePointSubject sits in a place listed among its accepted places.
 */
using Autohand;
using UnityEngine;

public class CheckIfPlaced : MonoBehaviour
{
    private PlacePointSubject subject;

    public UnityEngine.Events.UnityEvent correctPlace, incorrectPlace;
    
    void Start()
    {
        subject = GetComponent<PlacePointSubject>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Check(bool correctlyPlaced)
    {
        // Before Start has run, or when there is no current place, Check does nothing.
        if (subject != null &&
            subject.currentPlace != null &&
            subject.acceptedPlaces.Contains(subject.currentPlace))
        {
            if (correctlyPlaced)
            {
                correctPlace.Invoke();
            }
            else
            {
                incorrectPlace.Invoke();
            }
        }
    }
}
