/*
 * Runs the lesson as a numbered state from 1 to 15, and each state shows one instruction. Sink,
 * paper towel and hamper events plus six public dressing methods each advance the state by one.
 * Each advances only from the exact state before it, so steps taken early, late or twice are
 * ignored.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// This script is used to control the lesson in the NA PPE sample scene. 
/// Every state has a text that corresponds to the current step in the scene.
/// There's randomly placed triggers to trigger the lesson.
/// </summary>
public class NA_PPE_Lesson : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI lessonText;
    [SerializeField] private AudioSource successAudioClip;
    [SerializeField] private SinkHapticsOld sinkHaptics;
    [SerializeField] private PaperTowels_TriggerEvent paperTowelsTrigger;
    [SerializeField] private HamperTrigger hamperTrigger;
    /// <summary>
    /// Current step: 1 and 2 wash and dry, 3 to 8 dress, 9 to 14 undress and dispose, and 15 is
    /// done.
    /// </summary>
    private int state;
    bool changeState;
    
    // Start is called before the first frame update
    void Start()
    {
        sinkHaptics.onTriggerHandsWashed += SinkHaptics_OnTriggerHandsWashed;
        paperTowelsTrigger.onTriggerHandsDry += PaperTowels_onTriggerHandsDry;
        hamperTrigger.onTriggerDispose += HamperTrigger_onTriggerDispose;
        // Calling ChangeState directly at state 1 shows the first instruction without the success
        // sound.
        state = 1;
        ChangeState();
    }

    // Update is called once per frame
    void Update()
    {
        if(changeState){
            ChangeState();
        }
    }

    /// <summary>
    /// Every advance past state 1 plays the success sound before updating the text. Values outside
    /// 1 to 15 fall to the default branch and leave the text unchanged.
    /// </summary>
    private void ChangeState(){
        if(state > 1){
            successAudioClip.Play();
        }
        switch (state)
        {
            case 1:
                lessonText.text = "Wash your hands with soap and water for atleast 20 seconds.";
                break;
            
            case 2: 
                lessonText.text = "Dry your hands with a paper towel.";
                break;

            case 3:
                lessonText.text = "It's time to dress the mannequin! Place the gown on the mannequin.";
                break;
            
            case 4: 
                lessonText.text = "Place the pants on the mannequin.";
                break;

            case 5:
                lessonText.text = "Place the shoes on the mannequin.";
                break;
            
            case 6: 
                lessonText.text = "Place the gloves on the mannequin.";    
                break;
            case 7: 
                lessonText.text = "Place the mask on the mannequin.";
                break;

            case 8: 
                lessonText.text = "Place the goggles on the mannequin.";
                break;

            case 9: 
                lessonText.text = "It's time to undress the mannequin and dispose. Grab the goggles and dispose in the correct bin.";

                break;

            case 10: 
                lessonText.text = "Grab the mask and dispose in the correct bin.";

                break;

            case 11: 
                lessonText.text = "Grab the pants and dispose in the correct bin.";

                break;

            case 12: 
                lessonText.text = "Grab the gown and dispose in the correct bin.";

                break;

            case 13: 
                lessonText.text = "Grab the shoes and dispose in the correct bin.";

                break;

            case 14: 
                lessonText.text = "Grab the gloves and dispose in the correct bin.";

                break;

            case 15: 
                lessonText.text = "Congratulations! You've completed the lesson.";

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// The checks are separate ifs rather than else-ifs, but each needs a different object name, so
    /// one disposal advances at most one step.
    /// </summary>
    private void HamperTrigger_onTriggerDispose(Collider sender)
    {
        // Removal order is goggles, mask, bottoms, gown (named T-shirt_and_cap), shoes, gloves. Names
        // must match the collider's object exactly.
        if(state == 9 && sender.name == "Goggles"){
            state = 10;
            ChangeState();
        }

        if(state == 10 && sender.name == "Mask"){
            state = 11;
            ChangeState();
        }

        if(state == 11 && sender.name == "Bottoms"){
            state = 12;
            ChangeState();
        }

        if(state == 12 && sender.name == "T-shirt_and_cap"){
            state = 13;
            ChangeState();
        }

        if(state == 13 && sender.name == "Shoes"){
            state = 14;
            ChangeState();
        }
        // Either glove finishes the lesson, so the second glove's disposal arrives at state 15 and
        // changes nothing.
        if(state == 14 && (sender.name == "Glove_LeftHand" || sender.name == "Glove_RightHand")){
            state = 15;
            ChangeState();
        }
    }

    private void SinkHaptics_OnTriggerHandsWashed(object sender, System.EventArgs e)
    {
        // Washing counts only from state 1, and any later wash is ignored.
        if(state == 1){
            state = 2;
            ChangeState();
        }
    }

    private void PaperTowels_onTriggerHandsDry(object sender, System.EventArgs e)
    {
        // Touching the towels before washing has counted does nothing, so the hands must enter the
        // towel trigger again once state 2 begins.
        if(state == 2){
            state = 3;
            ChangeState();
        }
    }

    /// <summary>
    /// Gown step, 3 to 4. The dressing methods run gown, pants, shoes, gloves, mask, goggles, each
    /// requiring the state left by the previous one.
    /// </summary>
    public void ShirtTrigger()
    {
        if(state == 3){
            state = 4;
            ChangeState();
        }
    }

    public void PantsTrigger()
    {
        if(state == 4){
            state = 5;
            ChangeState();
        }
    }

    public void ShoesTrigger()
    {
        if(state == 5){
            state = 6;
            ChangeState();
        }
    }
    public void GlovesTrigger()
    {
        if(state == 6){
            state = 7;
            ChangeState();
        }
    }

    public void MaskTrigger()
    {
        if(state == 7){
            state = 8;
            ChangeState();
        }
    }

    /// <summary>
    /// Dressing the goggles ends the dressing phase at state 9, where the hamper's disposal events
    /// take over.
    /// </summary>
    public void GogglesTrigger()
    {
        if(state == 8){
            state = 9;
            ChangeState();
        }
    }
}
