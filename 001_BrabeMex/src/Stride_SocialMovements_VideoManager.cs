/*
 * Plays the narrated clips for eight figures and unlocks each figure's artifacts in order. Each
 * Play call takes a clip index: 0 for the intro, and 1 and 2 after the first and second artifact,
 * as called by the button tracker and ArtifactRepo_Tracker. Clips 0 and 1 make the next artifact
 * grabbable and set a new objective. Clip 2 only plays, except for the last figure, where it also
 * shows the teleporter and the completion UI. Captions and objectives are translation keys built
 * from fixed prefixes.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using TMPro; 
using Autohand;

public class Stride_SocialMovements_VideoManager : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private VideoNodeManager videoNodeManager;
    [SerializeField] private Slider slider;
    [SerializeField] private GameObject captionBox;
    [SerializeField] private AudioPlaybackVolumeAdjustment audioAdjustment;
    [SerializeField] private GameObject teleporter;
    [SerializeField] private GameObject completeUI;
    [SerializeField] private TextMeshProUGUI objectiveUI;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private TextMeshProUGUI textField;
    /// <summary>
    /// Each clip array is indexed by clip number, so it needs at least three URLs.
    /// </summary>
    [SerializeField] private string[] TinkerClips;
    [SerializeField] private string[] MarshallClips;
    [SerializeField] private string[] MalcolmClips;
    [SerializeField] private string[] MLKClips;
    [SerializeField] private string[] ParksClips;
    [SerializeField] private string[] ChavezClips;
    [SerializeField] private string[] GriffithsClips;
    [SerializeField] private string[] BanksClips;
    /// <summary>
    /// Two entries per figure in call order, 0 and 1 for the first figure up to 14 and 15 for the
    /// last, so at least 16 are needed.
    /// </summary>
    [SerializeField] private Grabbable[] grabbables;
    private const string CaptionKeyPrefix = "stride_social_movements_caption_";
    private const string ObjectiveKeyPrefix = "stride_social_movements_objective_";

 

    /// <summary>
    /// All artifacts start locked, and each becomes grabbable only when the clip before it plays.
    /// </summary>
    private void Start()
    {
        //Turn off all grabbables for artifacts
        foreach (var grab in grabbables)
        {
            grab.isGrabbable = false;
        }
    }
    
    //VIDEO INDEX 0 for next with no prompt, 1 & 2 for artifacts
    public void PlayMaryTinkerVideo(int clip)
    {
        //activate the caption box 
        captionBox.SetActive(true);

        // The caption box is activated only in this method, on every call, including indexes
        // outside 0 to 2. Such an index matches no case and plays nothing.
        switch (clip)
			{
            case 0:
            
            ShowCaption("tinker", 0);
            videoPlayer.url = TinkerClips[0];
            videoPlayer.Play();
            // Only the first figure's intro also notifies the video node manager's play handler.
            videoNodeManager.OnPlayButtonPressed();
            // Unlocks the first artifact; finding it leads ArtifactRepo_Tracker to call clip 1.
            grabbables[0].isGrabbable = true;
            SetObjective("black_armband");
            break;

            case 1:
            ShowCaption("tinker", 1);
            videoPlayer.url = TinkerClips[1];
            videoPlayer.Play();
            grabbables[1].isGrabbable = true;
            SetObjective("kent_state_cover");
            break;

            // Clip 2 unlocks nothing. ArtifactRepo_Tracker re-enables the intro button, so the
            // next figure's intro can follow.
            case 2:
            ShowCaption("tinker", 2);
            videoPlayer.url = TinkerClips[2];
            videoPlayer.Play();
            break;
            }

                adjustVolumeAtStart();
    }

    public void PlayThurgoodMarshallVideo(int clip)
    {
        // Same pattern, using grabbables 2 and 3.
        switch (clip)
			{
            case 0:

            ShowCaption("marshall", 0);
            videoPlayer.url = MarshallClips[0];
            videoPlayer.Play();
            grabbables[2].isGrabbable = true;
            SetObjective("gavel");
            break;

            case 1:

            ShowCaption("marshall", 1);
            videoPlayer.url = MarshallClips[1];
            videoPlayer.Play();
            grabbables[3].isGrabbable = true;
            SetObjective("elizabeth_eckford_picture");
            break;

            case 2:

            ShowCaption("marshall", 2);
            videoPlayer.url = MarshallClips[2];
            videoPlayer.Play();
            break;
            }

                adjustVolumeAtStart();
    }

    public void PlayMalcolmVideo(int clip)
    {
    
        // Same pattern, using grabbables 4 and 5.
        switch (clip)
			{

            case 0:

            ShowCaption("malcolm", 0);
            videoPlayer.url = MalcolmClips[0];
            videoPlayer.Play();
            grabbables[4].isGrabbable = true;
            SetObjective("malcolm_x_speech");
            break;

           case 1:

            ShowCaption("malcolm", 1);
            videoPlayer.url = MalcolmClips[1];
            videoPlayer.Play();
            grabbables[5].isGrabbable = true;
            SetObjective("black_panthers_picture");
            break;

            case 2:

            ShowCaption("malcolm", 2);
            videoPlayer.url = MalcolmClips[2];
            videoPlayer.Play();
            break;
            }
                adjustVolumeAtStart();

    }

    public void PlayMLKVideo(int clip)
    {
        // Same pattern, using grabbables 6 and 7.
        switch (clip)
			{

            case 0:

            ShowCaption("mlk", 0);
            videoPlayer.url = MLKClips[0];
            videoPlayer.Play();
            grabbables[6].isGrabbable = true;
            SetObjective("microphone");
            break;

            case 1:

            ShowCaption("mlk", 1);
            videoPlayer.url = MLKClips[1];
            videoPlayer.Play();
            grabbables[7].isGrabbable = true;
            SetObjective("sncc_button");
            break;

            case 2:

            ShowCaption("mlk", 2);
            videoPlayer.url = MLKClips[2];
            videoPlayer.Play();
            break;
            }
                adjustVolumeAtStart();
    }
    public void PlayParksVideo(int clip)
    {
        // Same pattern, using grabbables 8 and 9.
        switch (clip)
			{

            case 0:

            ShowCaption("parks", 0);
            videoPlayer.url = ParksClips[0];
            videoPlayer.Play();
            grabbables[8].isGrabbable = true;
            SetObjective("rosa_parks_bus");
            break;

            case 1:

            ShowCaption("parks", 1);
            videoPlayer.url = ParksClips[1];
            videoPlayer.Play();
            grabbables[9].isGrabbable = true;
            SetObjective("civil_rights_act");
            break;

            case 2:

            ShowCaption("parks", 2);
            videoPlayer.url = ParksClips[2];
            videoPlayer.Play();
            break;
            }
                adjustVolumeAtStart();
    }

    public void PlayChavezVideo(int clip)
   {
        // Same pattern, using grabbables 10 and 11.
        switch (clip)
			{

            case 0:

            ShowCaption("chavez", 0);
            videoPlayer.url = ChavezClips[0];
            videoPlayer.Play();
            grabbables[10].isGrabbable = true;
            SetObjective("farm_workers_flag");
            break;

            case 1:

            ShowCaption("chavez", 1);
            videoPlayer.url = ChavezClips[1];
            videoPlayer.Play();
            grabbables[11].isGrabbable = true;
            SetObjective("latino_population_data");
            break;

            case 2:

            ShowCaption("chavez", 2);
            videoPlayer.url = ChavezClips[2];
            videoPlayer.Play();
            break;
            }
            adjustVolumeAtStart();
   
   }

    public void PlayGriffithsVideo(int clip)
    {
        // Same pattern, using grabbables 12 and 13.
        switch (clip)
			{

            case 0:

            ShowCaption("griffiths", 0);
            videoPlayer.url = GriffithsClips[0];
            videoPlayer.Play();
            grabbables[12].isGrabbable = true;
            SetObjective("womens_rights_poster");
            break;

            case 1:

            ShowCaption("griffiths", 1);
            videoPlayer.url = GriffithsClips[1];
            videoPlayer.Play();
            grabbables[13].isGrabbable = true;
            SetObjective("equal_pay_act");
            break;

            case 2:

            ShowCaption("griffiths", 2);
            videoPlayer.url = GriffithsClips[2];
            videoPlayer.Play();
            break;
            }
                adjustVolumeAtStart();

    }

    public void PlayBanksVideo(int clip)
    {
        // Same pattern, using grabbables 14 and 15. Its clip 2 ends the sequence.
        switch (clip)
			{

            case 0:

            ShowCaption("banks", 0);
            videoPlayer.url = BanksClips[0];
            videoPlayer.Play();
            grabbables[14].isGrabbable = true;
            SetObjective("sioux_arrowhead");
            break;

            case 1:

            ShowCaption("banks", 1);
            videoPlayer.url = BanksClips[1];
            videoPlayer.Play();
            grabbables[15].isGrabbable = true;
            SetObjective("sioux_pottery");
            break;

            case 2:

            ShowCaption("banks", 2);
            videoPlayer.url = BanksClips[2];
            videoPlayer.Play();
            // The closing clip also turns on the teleporter and the completion UI. It is reached
            // from the final artifact in ArtifactRepo_Tracker.
            teleporter.SetActive(true);
            completeUI.SetActive(true);
            break;
            }

                adjustVolumeAtStart();
    }

    private void ShowCaption(string figure, int clip)
    {
        // Example: figure "tinker" with clip 0 gives the key
        // "stride_social_movements_caption_tinker_0", which is translated into textField.
        string key = CaptionKeyPrefix + figure + "_" + clip;
        VXRLTranslationHandler.Translate(textField, key);
    }

    private void SetObjective(string objective)
    {
        // Example: "gavel" gives the key "stride_social_movements_objective_gavel", which is
        // translated into objectiveUI.
        string key = ObjectiveKeyPrefix + objective;
        VXRLTranslationHandler.Translate(objectiveUI, key);

    }

    private void adjustVolumeAtStart()
    {
    }

}
