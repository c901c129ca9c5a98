/*
 * Checks a five-coaster matching puzzle in which each coaster's PlacePoint must hold the cup whose
 * object name matches its colour. CheckCoaster updates one colour's flag. Once all five points
 * hold something, every coaster turns green or red, and when all five match, the video is revealed
 * and started, music volume is adjusted and the next question appears. The arrays are indexed
 * Blue, Black, Red, Yellow, Green, so inspector order must follow that.
 */
using UnityEngine;

public class TrackCoasters : MonoBehaviour
{
    [SerializeField] private Autohand.PlacePoint[] coasters;
    [SerializeField] private MeshRenderer[] coastersMesh;
    
    [SerializeField] private GameObject videoPlayer;
    [SerializeField] private CanvasGroup videoPlayerController; 
    [SerializeField] private VideoNodeManager VideoNodemanager;
    [SerializeField] private GameObject GermanyQuestion;
    [SerializeField] private Material redMaterial, greenMaterial;
    [SerializeField] private AudioPlaybackVolumeAdjustment audioAdjustment;
    
    private bool BlueCoaster = false, BlackCoaster = false, RedCoaster = false, YellowCoaster = false, GreenCoaster = false;

    /// <summary>
    /// Colour strings other than the five listed change no flag but still trigger the full check.
    /// </summary>
    public void CheckCoaster(string coaster)
    {
        if (coaster == "Blue")
        {
            // The comparison is exact on the GameObject name, so a cup named in any other way, for
            // instance with an added suffix, counts as wrong.
            if (coasters[0].placedObject.name == "Blue Cup")
            {
                BlueCoaster = true;
            }
            else
            {
                BlueCoaster = false;
            }
        }
        
        if (coaster == "Black")
        {
            if (coasters[1].placedObject.name == "Black Cup")
            {
                BlackCoaster = true;
            }
            else
            {
                BlackCoaster = false;
            }
        }
        
        if (coaster == "Red")
        {
            if (coasters[2].placedObject.name == "Red Cup")
            {
                RedCoaster = true;
            }
            else
            {
                RedCoaster = false;
            }
        }
        
        if (coaster == "Yellow")
        {
            if (coasters[3].placedObject.name == "Yellow Cup")
            {
                YellowCoaster = true;
            }
            else
            {
                YellowCoaster = false;
            }
        }
        
        if (coaster == "Green")
        {
            if (coasters[4].placedObject.name == "Green Cup")
            {
                GreenCoaster = true;
            }
            else
            {
                GreenCoaster = false;
            }
        }
        
        CheckAllCoasters();
    }

    private void CheckAllCoasters()
    {
        // This runs before the success check so the coasters show their colours even on the call
        // that completes the puzzle.
        CheckAllCoastersFilled(); // for correct or incorrect material
        // Flags change only through CheckCoaster, so each colour needs at least one call after its
        // cup is placed; removing a cup leaves its flag as last set until that colour is checked
        // again.
        if (BlueCoaster && BlackCoaster && RedCoaster && YellowCoaster && GreenCoaster)
        {
            videoPlayer.SetActive(true);
            videoPlayerController.alpha = 1.0f;
            VideoNodemanager.OnPlayButtonPressed();
            audioAdjustment.AdjustMusicVolumeAtStart();
            GermanyQuestion.SetActive(true);
        }
    }

    private void CheckAllCoastersFilled()
    {
        // Feedback waits until all five points hold an object, so a partly filled board keeps its
        // current materials.
        if (coasters[0].GetPlacedObject() != null && coasters[1].GetPlacedObject() != null &&
            coasters[2].GetPlacedObject() != null && coasters[3].GetPlacedObject() != null &&
            coasters[4].GetPlacedObject() != null)
        {
            if (BlueCoaster)
            {
                coastersMesh[0].material = greenMaterial;
            }
            else
            {
                coastersMesh[0].material = redMaterial;
            }

            if (BlackCoaster)
            {
                coastersMesh[1].material = greenMaterial;
            }
            else
            {
                coastersMesh[1].material = redMaterial;
            }

            if (RedCoaster)
            {
                coastersMesh[2].material = greenMaterial;
            }
            else
            {
                coastersMesh[2].material = redMaterial;
            }

            if (YellowCoaster)
            {
                coastersMesh[3].material = greenMaterial;
            }
            else
            {
                coastersMesh[3].material = redMaterial;
            }

            if (GreenCoaster)
            {
                coastersMesh[4].material = greenMaterial;
            }
            else
            {
                coastersMesh[4].material = redMaterial;
            }
        }
    }
}
