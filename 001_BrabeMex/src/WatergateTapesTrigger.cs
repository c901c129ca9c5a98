/*
 * Drives the Watergate tape puzzle. Update polls four AudioSources, and each one that reaches two
 * seconds before its clip end sets its flag and crosses out an item in the notebook. Once all four
 * flags are set, OpenDrawer is scheduled five seconds later and opens the drawer only if
 * UnlockDrawer was called first. A fifth source, checked only while the tapes object is active,
 * shows the question near its end. Public methods also start the call audio and run the drawer
 * sequence.
 */
using UnityEngine;

public class WatergateTapesTrigger : MonoBehaviour
{
    [SerializeField] GameObject WatergateAudio;
    [SerializeField] AudioPlayerManager audioPlayerManager;

    [SerializeField] AudioSource phoneRingAudio;

    [SerializeField] Animator animator;
    [SerializeField] GameObject completeUI;

    [SerializeField] AudioSource audio1Slider;
    [SerializeField] AudioSource audio2Slider;
    [SerializeField] AudioSource audio3Slider;
    [SerializeField] AudioSource audio4Slider;
    [SerializeField] AudioSource audio5Slider;

    [SerializeField] GameObject watergateTapes;

    [SerializeField] GameObject newspaper;

    [SerializeField] NotebookTracker noteBookTracker;

    [SerializeField] WatergateTimelineTracker watergateTimelineTracker;

    private bool audio1 = false;
    private bool audio2 = false;
    private bool audio3 = false;
    private bool audio4 = false;
    private bool audio5 = false;

    private bool audioCompleted = false;

    private bool drawerUnlocked = false;

    [SerializeField] GameObject question;

    [SerializeField] AudioSource drawerSound;
    [SerializeField] TTSManager ttsManager;
    [SerializeField] GameObject fordPhotograph;

    /// <summary>
    /// Each finished source stops being polled because its flag stays set.
    /// </summary>
    void Update(){
        if(!audio1){
            CheckAudio1();
        }
        if(!audio2){
            CheckAudio2();
        }
        if(!audio3){
            CheckAudio3();
        }
        if(!audio4){
            CheckAudio4();
        }

        if(!audio5 && watergateTapes.activeSelf){
            CheckAudioEnd();
        }
    }

    public void PlayWatergateAudio(){
        phoneRingAudio.Stop();
        WatergateAudio.SetActive(true);
        audioPlayerManager.PlayAudioInternal();

    }

    public void CheckAudio1(){
        // With a 30 s clip the flag is set once time reaches 28 s; a clip under 2 s passes at
        // once.
        if(audio1Slider.time >= (audio1Slider.clip.length - 2)){
            audio1 = true;
            noteBookTracker.CrossOutBird();
        }

        CheckAllAudio();
    }

    public void CheckAudio2(){
        if(audio2Slider.time >= (audio2Slider.clip.length - 2)){
            audio2 = true;
            noteBookTracker.CrossOutCrystal();
        }

        CheckAllAudio();
    }

    public void CheckAudio3(){
        if(audio3Slider.time >= (audio3Slider.clip.length - 2)){
            audio3 = true;
            noteBookTracker.CrossOutEarth();
        }

        CheckAllAudio();
    }

    public void CheckAudio4(){
        if(audio4Slider.time >= (audio4Slider.clip.length - 2)){
            audio4 = true;
            noteBookTracker.CrossOutBust();
        }

        CheckAllAudio();
    }

    public void CheckAudioEnd(){
        if(audio5Slider.time >= (audio5Slider.clip.length - 2)){
            LaunchQuestion();
        }
    }

    public void LaunchQuestion()
    {
        question.SetActive(true);

    }

    /// <summary>
    /// Unlike OpenDrawer, this opens the drawer without checking drawerUnlocked, and also plays TTS
    /// entry 12 and writes note 8.
    /// </summary>
    public void LaunchDrawerAnimation()
    {
        animator.SetTrigger("openDrawer");
        drawerSound.Play();
        ttsManager.PlayTTS(12);
        fordPhotograph.SetActive(true);
        noteBookTracker.WriteNote(8);
    }

   private void CheckAllAudio(){
        if(audio1 && audio2 && audio3 && audio4){
            // The method is invoked by name, so renaming OpenDrawer stops this without a compile
            // error.
            Invoke("OpenDrawer", 5f);
        }
    }

    public void UnlockDrawer()
    {
        drawerUnlocked = true;
    }

    public void OpenDrawer()
    {
        // If the drawer is still locked when this fires, nothing happens and it is not retried.
        if(drawerUnlocked){
            animator.SetTrigger("openDrawer");
        }
    }

 
    /// <summary>
    /// Shows the completion UI only when the timeline tracker reports its activity done.
    /// </summary>
    private void CompleteExperience()
    {
        if(watergateTimelineTracker.IsActivityCompleted()){
            completeUI.SetActive(true);

        }
    }

   

    public bool AudioCompleted()
    {
        return audioCompleted;
    }

}
