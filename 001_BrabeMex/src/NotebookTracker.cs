/*
 * Keeps the investigation notebook: four found flags, crossout marks with a writing sound, and
 * numbered notes. Each Found method sets its flag and rechecks progress. Once all four are found,
 * an instance with ovalOffice set unlocks the drawer once, and any other instance enables the
 * police alarm collider.
 */
using UnityEngine;

public class NotebookTracker : MonoBehaviour
{
    [SerializeField] private GameObject[] crossout;
    [SerializeField] private WatergateTapesTrigger watergateTapesTrigger;
    private bool object1;
    private bool object2;
    private bool object3;
    private bool object4;
    private bool drawerUnlocked;
    /// <summary>
    /// Sets which outcome finding all four objects leads to: the drawer unlock when true, the
    /// police alarm collider when false.
    /// </summary>
    [SerializeField] private bool ovalOffice;
    private AudioSource writingAudio;
    [SerializeField] PoliceAlarmTrigger policeAlarmTrigger;
    [SerializeField] private GameObject[] notes;
    [SerializeField] private GameObject[] NoteCanvas;
    [SerializeField] private GameObject policeAlarmCollider;

    // Start is called before the first frame update
    void Start()
    {
        writingAudio = GetComponent<AudioSource>();
    }

    public void FoundEarth()
    {
        object1 = true;
        CheckAllObjectsFound();
    }

    /// <summary>
    /// CrossOut methods use crossout indexes 0 to 3 in the order Earth, Bust, Bird, Crystal, so the
    /// array needs at least four entries.
    /// </summary>
    public void CrossOutEarth()
    {
        crossout[0].SetActive(true);
        writingAudio.Play();
    }
    public void FoundBust()
    {
        object2 = true;
        CheckAllObjectsFound();
    }

    public void CrossOutBust()
    {
        crossout[1].SetActive(true);
        writingAudio.Play();
    }

    public void FoundBird()
    {
        object3 = true;
        CheckAllObjectsFound();
    }

    public void CrossOutBird()
    {
        crossout[2].SetActive(true);
        writingAudio.Play();
    }

    public void FoundCrystal()
    {
        object4 = true;
        CheckAllObjectsFound();
    }

    public void CrossOutCrystal()
    {
        crossout[3].SetActive(true);
        writingAudio.Play();
    }
    private void CheckAllObjectsFound()
    {
        // drawerUnlocked limits the unlock to one call, even if a Found method runs again.
        if(object1 && object2 && object3 && object4 && !drawerUnlocked && ovalOffice)
        {
            watergateTapesTrigger.UnlockDrawer();
            drawerUnlocked = true;
        }
        // Runs after every Found call; its own check needs all four flags and ovalOffice false.
        PoliceAlarm();
    }

    private void PoliceAlarm()
    {
        if (object1 && object2 && object3 && object4 && !ovalOffice)
        {
            policeAlarmCollider.SetActive(true);
        }
    }

    public void WriteNote(int note)
    {
        writingAudio.Play();

        // Notes above 6 swap the first note canvas for the second, so note 7 turns on the second
        // canvas before notes[7] appears.
        if(note > 6)
        {
            NoteCanvas[0].SetActive(false);
            NoteCanvas[1].SetActive(true);
        }

        notes[note].SetActive(true);
    }
}
