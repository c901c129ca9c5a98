/*
 * Runs a linear tutorial of seven slides. Each state shows its slide, enables or highlights the
 * objects it needs, and subscribes one completion handler to a game event: a 911 call, grabbing
 * the evacuate object, grabbing the dry powder extinguisher, pulling its pin, or putting out the
 * practice fire. Each handler raises its public delegate and moves to the next state, and every
 * transition drops the old state's subscription before adding the new one. When an extinguisher or
 * the phone respawns, the stored reference is swapped and the current state is set up again.
 */
using Autohand;
using UnityEngine;
using UnityEngine.UI;

public class FireExtinguisherTutorial : MonoBehaviour
{
    public delegate void FireExtinguisherTutorialDelegate();

    /// <summary>
    /// Raised when the dry powder extinguisher is grabbed in slide four, which comes after the call
    /// and evacuate steps.
    /// </summary>
    public FireExtinguisherTutorialDelegate OnCompleteGrabExercise;

    public FireExtinguisherTutorialDelegate OnCompleteCallExercise;
    public FireExtinguisherTutorialDelegate OnCompletePinExercise;
    public FireExtinguisherTutorialDelegate OnCompleteEvacuateExercise;
    public FireExtinguisherTutorialDelegate OnCompleteFireExercise;

    [SerializeField] private FireScenarioManager fireScenarioManager;
    [SerializeField] private FireExtinguisherStation extinguisherStation;

    [SerializeField] private Fire practiceFire;

    // Bob Arrows
    [SerializeField] private GameObject dryPowderBobArrow;
    [SerializeField] private GameObject phoneBobArrow;
    [SerializeField] private GameObject evacuateBobArrow;
    [SerializeField] private GameObject evacuateParentObj;

    [SerializeField] private Autohand.Grabbable evacuateGrabbable;

    [Header("Extinguishers")]
    public FireExtinguisher dryPowderExtinguisher;
    public FireExtinguisher waterExtinguisher;
    public FireExtinguisher c02Extinguisher;
    public FireExtinguisher foamExtinguisher;
    public FSPhone phone;

    // Slides
    [Header("Slides")]
    [SerializeField] private GameObject slideOne;
    [SerializeField] private GameObject slideTwo;
    [SerializeField] private GameObject slideThree;
    [SerializeField] private GameObject slideFour;
    [SerializeField] private GameObject slideFive;
    [SerializeField] private GameObject slideSix;
    [SerializeField] private GameObject slideSeven;

    // Buttons
    [SerializeField] private Button nextButtonSlideOne;
    [SerializeField] private Button resetButton;

    /// <summary>
    /// Holds the enum's default value until Start moves to SlideOne.
    /// </summary>
    private TutorialState currentState; // Track the current state of the tutorial

    [SerializeField] private AudioSource slideCompleteAudioSource;

    private bool isFirstStateChange = true; // Track if it's the first state change

    void Start()
    {
        nextButtonSlideOne.onClick.AddListener(CompleteSlideOne); // Set up listener
        // The reset button only restarts the practice fire; it does not change the tutorial state.
        resetButton.onClick.AddListener(() => practiceFire.ResetFire());

        // Initialize the starting state
        TransitionToState(TutorialState.SlideOne);

        // The phone stays ungrabbable until slide two enables it.
        phone.SetGrabbingEnabled(false);
    }

    /// <summary>
    /// Unsubscribing reads the old currentState, so it has to happen before currentState is
    /// reassigned. The sound plays only when the state actually changes after the first transition,
    /// so re-entering the same state, as the respawn handlers do, sets that state up again
    /// silently.
    /// </summary>
    private void TransitionToState(TutorialState newState)
    {
        // Unsubscribe from the current state events to prevent multiple triggers
        UnsubscribeFromCurrentState();

        // Check if the state is actually changing
        if (isFirstStateChange)
        {
            isFirstStateChange = false; // Skip the audio on the first change
        }
        else if (currentState != newState)
        {
            // Play audio only on non-first transitions
            slideCompleteAudioSource.Play();
        }

        // Set the new state
        currentState = newState;

        // Handle the new state
        switch (currentState)
        {
            case TutorialState.SlideOne:
                ActivateSlide(slideOne);
                break;

            case TutorialState.SlideTwo:
                ActivateSlide(slideTwo);
                phone.ActivateCallButton();
                phone.SetGrabbingEnabled(true);
                // This arrow is hidden again when slide three begins.
                phoneBobArrow.SetActive(true);
                phone.On911CallMade += CompleteSlideTwo; // Subscribe to call event
                break;

            case TutorialState.SlideThree:
                ActivateSlide(slideThree);
                phoneBobArrow.SetActive(false);
                evacuateBobArrow.SetActive(true);
                evacuateParentObj.SetActive(true);
                // Subscribe to evacuate grab event
                evacuateGrabbable.OnGrabEvent += CompleteSlideThree;
                break;

            case TutorialState.SlideFour:
                ActivateSlide(slideFour);
                evacuateBobArrow.SetActive(false);
                // Entering slide four calls EvacuatePractice on the scenario manager, right after
                // the evacuate object has been grabbed.
                fireScenarioManager.EvacuatePractice();
                // Subscribe to fire extinguisher grab event
                dryPowderExtinguisher.grabComponent.OnGrabEvent += CompleteSlideFour;
                dryPowderExtinguisher.EnableGrabbing();
                dryPowderBobArrow.SetActive(true);
                break;

            case TutorialState.SlideFive: // Pin pulling step
                ActivateSlide(slideFive);
                // Unlike slide four, this enables grabbing of both the pin and the body and
                // prepares the extinguisher for the tutorial, so pulling the pin can advance to
                // slide six.
                dryPowderExtinguisher.EnablePinAndExtinguisherGrabbing();
                dryPowderExtinguisher.SetupForTutorial();
                dryPowderExtinguisher.OnPinPull += CompleteSlideFive; // Subscribe to pin pulled event
                break;

            case TutorialState.SlideSix:
                ActivateSlide(slideSix);
                dryPowderBobArrow.SetActive(false);
                practiceFire.StartFire(); // Start fire for the setup
                practiceFire.OnFireExtinguished += CompleteSlideSix; // Subscribe to fire extinguished event
                break;

            case TutorialState.SlideSeven: // End of tutorial
                ActivateSlide(slideSeven);
                break;
        }
    }

    // Hide all slides and show the selected one
    private void ActivateSlide(GameObject slide)
    {
        // Slide seven is not in this list; it is the last state and nothing follows it.
        slideOne.SetActive(false);
        slideTwo.SetActive(false);
        slideThree.SetActive(false);
        slideFour.SetActive(false);
        slideFive.SetActive(false);
        slideSix.SetActive(false);

        slide.SetActive(true);
    }

    // Unsubscribe from the current state to prevent multiple activations
    private void UnsubscribeFromCurrentState()
    {
        // Slides one and seven subscribe to nothing, so they need no case.
        switch (currentState)
        {
            case TutorialState.SlideTwo:
                phone.On911CallMade -= CompleteSlideTwo;
                break;

            case TutorialState.SlideThree:
                evacuateGrabbable.OnGrabEvent -= CompleteSlideThree;
                break;

            case TutorialState.SlideFour:
                dryPowderExtinguisher.grabComponent.OnGrabEvent -= CompleteSlideFour;
                break;

            case TutorialState.SlideFive:
                dryPowderExtinguisher.OnPinPull -= CompleteSlideFive;
                break;

            case TutorialState.SlideSix:
                practiceFire.OnFireExtinguished -= CompleteSlideSix;
                break; 
        }
    }

    // Transition methods handle moving to the next state and unsubscribing
    public void CompleteSlideOne()
    {
        TransitionToState(TutorialState.SlideTwo);
    }

    public void CompleteSlideTwo()
    {
        
        // Each completion raises its delegate before the transition, so listeners run while the
        // old state is still current.
        OnCompleteCallExercise?.Invoke();
        TransitionToState(TutorialState.SlideThree);
    }

    public void CompleteSlideThree(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        OnCompleteEvacuateExercise?.Invoke();
        TransitionToState(TutorialState.SlideFour);
    }

    public void CompleteSlideFour(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        OnCompleteGrabExercise?.Invoke();
        TransitionToState(TutorialState.SlideFive);
    }

    public void CompleteSlideFive()
    {
        OnCompletePinExercise?.Invoke();
        TransitionToState(TutorialState.SlideSix);
    }

    /// <summary>
    /// The extinguisher type from the event is ignored, so any extinguisher that puts out the
    /// practice fire completes this step.
    /// </summary>
    public void CompleteSlideSix(ExtinguisherType type)
    {
        OnCompleteFireExercise?.Invoke();
        TransitionToState(TutorialState.SlideSeven);
    }

    /// <summary>
    /// Stores the respawned extinguisher by its type; only the dry powder one is used by the states
    /// here, and the others are only stored. Re-running the current state's setup then subscribes
    /// that state's handler on the newly stored object and re-enables what the state enables.
    /// </summary>
    public void OnExtinguisherRespawned(FireExtinguisher newExtinguisher)
    {
        // update extinguisher references
        switch (newExtinguisher.ExtinguisherType)
        {
            case ExtinguisherType.DryPowder:
                dryPowderExtinguisher = newExtinguisher;
                break;
            case ExtinguisherType.Foam:
                foamExtinguisher = newExtinguisher;
                break;
            case ExtinguisherType.C02:
                c02Extinguisher = newExtinguisher;
                break;
            case ExtinguisherType.Water:
                waterExtinguisher = newExtinguisher;
                break;
        }

        // Re-invoke the current state setup
        TransitionToState(currentState);
    }

    /// <summary>
    /// The parameter has the same name as the field, so this.phone is needed to store the new
    /// phone.
    /// </summary>
    public void OnPhoneRespawned(FSPhone phone)
    {
        this.phone = phone;

        // Re-invoke the current state setup
        TransitionToState(currentState);
    }
}
