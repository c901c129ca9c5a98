/*
 * Turns a touch pad into the place where the local player leaves a fingerprint with a bare
 * fingertip. On the master client, the first ungloved fingertip to enter this object's trigger
 * places the print once. Placing it turns on the processing surface this pad is set up for (dust,
 * spray, fume or ink), swaps the UI text and sprite, recolors the highlight, plays a tap sound and
 * raises OnFingerprintPress. A separate highlight trigger fades the highlight and UI out while a
 * fingertip, or after placement a MagneticApplicator-tagged object, is inside, and fades them back
 * in when it leaves; Update runs that fade. Finishing the dust fade, or spraying with one of two
 * listed liquids, hides this whole object.
 */
using System.Collections.Generic;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Misc;

public class FingerprintPlaceSurface : MonoBehaviour
{
    /// <summary>
    /// Signature for the OnFingerprintPress event, which takes no arguments.
    /// </summary>
    public delegate void OnFingerprintPressDelegate();

    #region Other Variables

    /// <summary>
    /// Raised at the end of PlaceFingerprint, so in practice at most once per pad and only on the
    /// master client.
    /// </summary>
    public OnFingerprintPressDelegate OnFingerprintPress;
    
    /// <summary>
    /// Becomes true in PlaceFingerprint and nothing here sets it back. It stops OnTriggerEnter from
    /// placing a second print, and it is required for the exit sound and for applicator objects to
    /// trigger the highlight fade.
    /// </summary>
    public bool hasFingerprintPlaced { get; private set; } = false;

    // One of these should always be set to true
    [Header("Surface Type")]
    [SerializeField] private bool isDustable;
    /// <summary>
    /// PlaceFingerprint checks these flags in the order dustable, chemical, fumable, ink, and acts
    /// only on the first one that is true. If none is true it shows fingerprintPlacedText instead.
    /// </summary>
    [ShowIf("isDustable")]
    public DustableFingerprintSurface dustableFingerprintSurface;
    
    /// <summary>
    /// Start subscribes to this surface's sprayable component, so it must be assigned whenever
    /// isChemical is set.
    /// </summary>
    [SerializeField] private bool isChemical;
    [ShowIf("isChemical")]
    [SerializeField] private SprayableFingerprintSurface sprayableFingerprintSurface;
    
    [SerializeField] private bool isFumable;
    [ShowIf("isFumable")]
    [SerializeField] private FumableFingerprintSurface fumableFingerprintSurface;
    
    /// <summary>
    /// Object already in the scene that is rotated and shown when an ink print is placed.
    /// </summary>
    [SerializeField] private bool isInk;
    [ShowIf("isInk")]
    [SerializeField] private GameObject inkFingerprint;

    // UI Communication
    [Header("Text")]
    [SerializeField] private TextMeshProUGUI placeFingerprintText;
    /// <summary>
    /// Shown only when no surface flag is set; its color is also used as the shared text color
    /// cached in Start.
    /// </summary>
    [SerializeField] private TextMeshProUGUI fingerprintPlacedText;
    /// <summary>
    /// PlaceFingerprint fills this with a dust or spray prompt and shows it; the fumable and ink
    /// paths leave it hidden.
    /// </summary>
    [SerializeField] private TextMeshProUGUI readyText;

    [Header("Images")]
    [SerializeField] private Image fingerprintImage;
    /// <summary>
    /// One of these sprites is swapped into fingerprintImage when the print is placed.
    /// </summary>
    [SerializeField] [ShowIf("isDustable")] private Sprite dustSprite;
    [SerializeField] [ShowIf("isChemical")] private Sprite spraySprite;
    [SerializeField] [ShowIf("isFumable")] private Sprite fumeSprite;

    // Color/Highlight Stuff
    [Header("Mesh/Color Stuff")]
    [SerializeField] private MeshRenderer highlightMeshRenderer;
    /// <summary>
    /// Written to both the highlight material and the cached highlight color, so later fades keep
    /// the completed color and only change its alpha.
    /// </summary>
    [SerializeField] private Color fingerprintCompletedColor;
    /// <summary>
    /// Opacity change per second, because Update multiplies it by Time.deltaTime. For example, a
    /// rate of 2 fades from 1 to 0 in half a second.
    /// </summary>
    [SerializeField] private float highlightLerpOpactityRate;
    
    /// <summary>
    /// Colors are structs, so these cached copies have their alpha changed and are then assigned
    /// back to the components.
    /// </summary>
    private Color fingerprintImageColor;
    private Color highlightMeshRendererColor;
    private Color textColor;
    
    // Created private list for detection of finger gameobjects
    private List<GameObject> leftFingertips = new List<GameObject>();
    /// <summary>
    /// Filled by the PlayerLeftHand and PlayerRightHand getters and searched with Contains in
    /// CheckIfIsFingertip.
    /// </summary>
    private List<GameObject> rightFingertips = new List<GameObject>();
    
    
    // Triggers to detect when finger gameobjects are near by
    [Header("Triggers")]
    [SerializeField] private TriggerDelegateObject highlightTrigger;
    
    // Audio
    [Header("Audio")]
    [SerializeField] private AudioSource fingerTapAudioSource;
    [SerializeField] private AudioSource fingerExitAudioSource;

    /// <summary>
    /// Only one of these two should be true. The trigger handlers and the editor buttons always set
    /// them as a pair.
    /// </summary>
    private bool isLerpingHighlightAlphaDown;
    private bool isLerpingHighlightAlphaUp;
    /// <summary>
    /// Alpha the highlight material has at Start. The highlight only follows the fade while the
    /// opacity is below it, so it never goes brighter than its authored alpha. With a max of 0.4
    /// and an opacity of 0.7, the text is at 0.7 and the highlight stays as it was.
    /// </summary>
    private float highlightAlphaMax;
    private bool hasPlayedFingertipExitSound;

    private Hand playerRightHand;
    private Hand playerLeftHand;

    /// <summary>
    /// Inspector buttons that start a fade by hand, setting the flags the same way the triggers do.
    /// </summary>
    [Button("Lerp Down", EButtonEnableMode.Always)]
    void LerpDown()
    {
        isLerpingHighlightAlphaDown = true;
        isLerpingHighlightAlphaUp = false;
    }
    
    [Button("LerpUp", EButtonEnableMode.Always)]
    void LerpUp()
    {
        isLerpingHighlightAlphaDown = false;
        isLerpingHighlightAlphaUp = true;
    }

    // Lazily fetches the local player's hands and caches their fingertip objects
    private Hand PlayerRightHand
    {
        get
        {
            // Fingertips are added only on the fetch that fills the cache.
            if (playerRightHand == null)
            {
                // Requires LocalPlayerManager to already have the local player's hands when the
                // getter is first read.
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;

                foreach (Finger finger in playerRightHand.fingers)
                {
                    rightFingertips.Add(finger.tip.gameObject);
                }
            }

            return playerRightHand;
        }
    }

    private Hand PlayerLeftHand
    {
        get
        {
            if (playerLeftHand == null)
            {
                playerLeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand;

                foreach (Finger finger in playerLeftHand.fingers)
                {
                    leftFingertips.Add(finger.tip.gameObject);
                }
            }

            return playerLeftHand;
        }
    }
    #endregion

    #region Unity Methods
    private void Start()
    {
        // Cached refs
        highlightAlphaMax = highlightMeshRenderer.material.color.a;
        
        // The RGB of these colors is kept and only their alpha is rewritten during fades.
        fingerprintImageColor = fingerprintImage.color;
        highlightMeshRendererColor = highlightMeshRenderer.material.color;
        textColor = fingerprintPlacedText.color;
        
        // Triggers that set the current lerp value for the highlight so when it enters the lerp can start downward where it left off or vice versa
        highlightTrigger.OnTriggerEnterEvent += HighlightOnTriggerEnter;
        highlightTrigger.OnTriggerExitEvent += HighlightOnTriggerExit;

        // Each processing surface starts inactive and is turned on only by PlaceFingerprint.
        if (isDustable)
        {
            // Once the dust fade finishes, FingerprintHasBeenDusted hides this pad.
            dustableFingerprintSurface.OnFingerprintFinishLerp += FingerprintHasBeenDusted;
            
            dustableFingerprintSurface.gameObject.SetActive(false);
        }

        if (isChemical)
        {
            // Every spray on this surface reports its liquid type, and FingerprintHasBeenSprayed
            // decides whether to hide the pad.
            sprayableFingerprintSurface.sprayableComponent.OnSpray += FingerprintHasBeenSprayed;
            
            sprayableFingerprintSurface.gameObject.SetActive(false);
        }
        
        // Reading the properties forces the lazy hand lookup, so both fingertip lists are filled
        // during Start.
        Debug.Log(PlayerLeftHand);
        Debug.Log(PlayerRightHand);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Placement runs only on the master client. On other clients this trigger does nothing.
        if (!hasFingerprintPlaced && PhotonNetwork.IsMasterClient)
        {
            if (CheckIfIsFingertip(other.gameObject))
            {
                PlaceFingerprint();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (hasFingerprintPlaced && PhotonNetwork.IsMasterClient)
        {
            if (CheckIfIsFingertip(other.gameObject))
            {
                // Stops the exit sound from restarting while it is already playing, for example
                // when several fingertips leave in a row.
                if (!fingerExitAudioSource.isPlaying)
                {
                    fingerExitAudioSource.Play();
                }
            }
        }
    }

    /// <summary>
    /// Starts fully visible. It is kept between fades, so a reversed fade continues from where it
    /// stopped.
    /// </summary>
    private float highlightCurrentLerpOpacity = 1f;
    
    private void Update()
    {    
        // The fade can pass 0 by one step. From 0.05 with a step of 0.1 it reaches -0.05, and the
        // next frame takes the else branch and clears the flag.
        if (isLerpingHighlightAlphaDown)
        {
            if (highlightCurrentLerpOpacity > 0f)
            {
                highlightCurrentLerpOpacity -= highlightLerpOpactityRate * Time.deltaTime;
        
                SetTextImageOpacity(highlightCurrentLerpOpacity);
                
        
                if (highlightCurrentLerpOpacity < highlightAlphaMax)
                {    
                    SetHighlightOpacity(highlightCurrentLerpOpacity);
                }
            }
            else
            {
                isLerpingHighlightAlphaDown = false;
            }
        } 
        else if (isLerpingHighlightAlphaUp)
        {
            // When the opacity reaches 1 the up flag stays set, but nothing changes any more.
            if (highlightCurrentLerpOpacity < 1f)
            {
                highlightCurrentLerpOpacity += highlightLerpOpactityRate * Time.deltaTime;
        
                SetTextImageOpacity(highlightCurrentLerpOpacity);
                
        
                if (highlightCurrentLerpOpacity < highlightAlphaMax)
                {    
                    SetHighlightOpacity(highlightCurrentLerpOpacity);
                }
            }
        }
        else
        {
            // Reached only when neither flag is set.
            isLerpingHighlightAlphaUp = false;
        }
    }

    // Cases where highlight should fade when fingerprint gets close
    private void HighlightOnTriggerEnter(Collider other)
    {
        // Applicator objects trigger the fade only after placement; fingertips trigger it at any
        // time. CheckIfIsFingertip also gives a haptic pulse, so entering this trigger vibrates
        // the hand.
        if (hasFingerprintPlaced && other.gameObject.IsTaggedAs("MagneticApplicator"))
        {
            isLerpingHighlightAlphaUp = false;

            isLerpingHighlightAlphaDown = true;
        }
        else if (CheckIfIsFingertip(other.gameObject))
        {
            isLerpingHighlightAlphaUp = false;

            isLerpingHighlightAlphaDown = true;
        }
    }
    
    // Cases where highlight should appear back when fingerprint goes away
    private void HighlightOnTriggerExit(Collider other)
    {
        if (hasFingerprintPlaced && other.gameObject.IsTaggedAs("MagneticApplicator"))
        {
            isLerpingHighlightAlphaDown = false;

            isLerpingHighlightAlphaUp = true;
        }
        else if (CheckIfIsFingertip(other.gameObject))
        {
            isLerpingHighlightAlphaDown = false;

            isLerpingHighlightAlphaUp = true;
        }
    }
    #endregion

    #region Custom Methods

    /// <summary>
    /// Marks the pad as used, hides the prompt, applies the effect for the first true surface flag,
    /// and then always recolors the highlight, plays the tap and raises OnFingerprintPress.
    /// </summary>
    private void PlaceFingerprint()
    {
        hasFingerprintPlaced = true;
        
        placeFingerprintText.gameObject.SetActive(false);

        if (isDustable)
        {
            readyText.text = "READY TO BE DUSTED";
            
            readyText.gameObject.SetActive(true);

            fingerprintImage.sprite = dustSprite;
            
            dustableFingerprintSurface.gameObject.SetActive(true);
        }
        else if (isChemical)
        {
            readyText.text = "READY TO BE SPRAYED";
            
            readyText.gameObject.SetActive(true);
            
            fingerprintImage.sprite = spraySprite;
            
            sprayableFingerprintSurface.gameObject.SetActive(true);
        }
        else if (isFumable)
        {
            // For fumable and ink prints, the sprite and highlight are hidden instead of showing
            // ready text.
            fingerprintImage.enabled = false;

            fumableFingerprintSurface.gameObject.SetActive(true);

            highlightMeshRenderer.enabled = false;
        }
        else if (isInk)
        {
            highlightMeshRenderer.enabled = false;
            fingerprintImage.enabled = false;
            
            // Gives each ink print a random yaw about its local Y axis within the range given.
            inkFingerprint.transform.localRotation = Quaternion.Euler(0, Random.Range(-16f, .8f), 0);
            inkFingerprint.SetActive(true);
            
        }
        else
        {
            fingerprintPlacedText.gameObject.SetActive(true);
        }
        
        // Both assignments are needed. Without updating the cached color, the next
        // SetHighlightOpacity would put the old color back.
        highlightMeshRenderer.material.color = fingerprintCompletedColor;
        highlightMeshRendererColor = fingerprintCompletedColor;
        
        fingerTapAudioSource.Play();

        OnFingerprintPress?.Invoke();
    }

    // Called in Update during highlight lerps, sets image opacity to match
    private void SetTextImageOpacity(float value)
    {
        // All three texts and the image share one alpha.
        textColor.a = value;

        placeFingerprintText.color = textColor;
        fingerprintPlacedText.color = textColor;
        readyText.color = textColor;

        fingerprintImageColor.a = value;
        fingerprintImage.color = fingerprintImageColor;
    }
    
    // Called in Update during highlight lerps, sets opacity of current lerp value stored
    private void SetHighlightOpacity(float value)
    {
        highlightMeshRendererColor.a = value;
        highlightMeshRenderer.material.color = highlightMeshRendererColor;
    }

    /// <summary>
    /// Returns true only for a fingertip of the local player on a hand without a glove. The left
    /// hand is checked first, and a match plays a short haptic pulse on that hand as a side effect.
    /// </summary>
    private bool CheckIfIsFingertip(GameObject other)
    {
        // Unity's bool conversion on Hand; both hands must resolve, which also makes sure the
        // fingertip lists are filled.
        if (PlayerLeftHand && PlayerRightHand)
        {
            if (leftFingertips.Contains(other) && !BelveTraGloveManager.Instance.hasLeftGloveOn)
            {
                PlayerLeftHand.PlayHapticVibration(.5f, .2f);
                return true;
            }
        
            if (rightFingertips.Contains(other) && !BelveTraGloveManager.Instance.hasRightGloveOn)
            {
                PlayerRightHand.PlayHapticVibration(.5f, .2f);
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Hides the whole pad, including its UI, once the dust fade is complete.
    /// </summary>
    private void FingerprintHasBeenDusted()
    {
        gameObject.SetActive(false);
    }

    private void FingerprintHasBeenSprayed(SpritzerLiquidType liquidType)
    {
        // Only these two liquid types hide the pad; sprays of any other type leave it active.
        if (liquidType.Equals(SpritzerLiquidType.DI1234) || liquidType.Equals(SpritzerLiquidType.DFO))
        {
            gameObject.SetActive(false);
        }
    }
    #endregion
}
