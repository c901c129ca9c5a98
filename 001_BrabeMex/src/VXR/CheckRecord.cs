using UnityEngine;

namespace VXR{
/// <summary>
/// A record puzzle: only the object named "Record (2)" counts as the right one.
/// </summary>
public class CheckRecord : MonoBehaviour
{

    [SerializeField] GameObject note;
    Animator animator;
    Autohand.PlacePoint placePoint;
    [SerializeField] Autohand.PlacePoint spotlight;
    [SerializeField] LightPattern lightPattern;
    [SerializeField] AudioSource initialMusic;
    [SerializeField] AudioSource partyMusic;
    [SerializeField] AudioSource wrongRecord;
    [SerializeField] HintManager hintManager;
    [SerializeField] GameObject musicParticles; 
    [SerializeField] GameObject novelNote;


    // Start is called before the first frame update
    void Start()
    {
        placePoint = GetComponent<Autohand.PlacePoint>();
    }

    public void CheckPlacedRecord()
    {
        /*
         * Check if name of the record on the stand matches specific name: "Record (2)"
         * If correct, show journal note, play music, turn on spotlight
         */
        if(placePoint.GetPlacedObject().name == "Record (2)")
        {
            // Muted rather than stopped, so the first track keeps its place.
            initialMusic.mute = true;
            partyMusic.Play();
            note.SetActive(true);
            animator = note.GetComponent<Animator>();
            Debug.Log("Correct record");
            animator.SetTrigger("fall");
            
            // Enables the spotlight's PlacePoint so the next puzzle step can take objects.
            spotlight.enabled = true;

            lightPattern.StopPattern();

            // The hint moves on each time the right record is placed again.
            hintManager.UpdateHint();

            musicParticles.SetActive(true);

            novelNote.SetActive(true);
        }
        else
        {
            // A wrong record also hides particles left from an earlier correct placement.
            musicParticles.SetActive(false);
            wrongRecord.Play();
        }
        
       
    }
}
}
