/*
 * Wires a round together in Start by subscribing to completed reps, food eaten by the mouth, and
 * the timer's start and finish. Eating starts the timer and, unless the animator is already in
 * doLift, begins the lift and enables the rep collider. Each rep increments a count shown in text
 * and is passed on to the trials system. Timer start resets the count and advances the attempt
 * index. Timer finish notifies trials, depletes the energy bar, ends the lift and disables the rep
 * collider.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;

public class NutritionGameManager : MonoBehaviour
{
    [SerializeField] private MultiplierTimer multiplierTimer;
    [SerializeField] private EnergyBar energyBar;
    [SerializeField] private ParticleSystem confettiParticleSystem;
    [SerializeField] private TextMeshProUGUI totalRepsText;
    [SerializeField] private CadaverMouth mouth;
    [SerializeField] private Trials trialsSystem;
    [SerializeField] private RepCounter repCounter;
    [SerializeField] private CadaverClipboard clipboard;

    public FoodSource[] foodSourcesInGame;

    public int maxNumOfActiveFoodObjectsAllowed;
    public int repTarget = 20;
    private CadaverRoot cadaverRoot;

    #region DATAPROPER

    public int numberOfFoodObjectsActive = 0;
    public int currentExperimentAttemptIndex = 0;
    int totalRepsCompleted = 0;
    public int GetReps { get { return this.totalRepsCompleted; } }


    #endregion

    void Awake()
    {
    }

    void Start()
    {
        // CadaverRoot, like the Animator used in OnFoodEat, is taken from this same GameObject.
        cadaverRoot = GetComponent<CadaverRoot>();

        this.repCounter.OnRepComplete += OnRepComplete;

        this.mouth.OnFoodEat += OnFoodEat;

        this.multiplierTimer.OnTimerStarted += OnTimerStart;
        this.multiplierTimer.OnTimerFinished += OnTimerFinished;
    }

    void OnRepComplete()
    {
        this.totalRepsCompleted++;
        this.totalRepsText.text = (this.GetReps).ToString();
        trialsSystem.OnRep();
    }

    void OnTimerStart()
    {
        this.totalRepsCompleted = 0;
        this.totalRepsText.text = (this.GetReps).ToString();
        this.currentExperimentAttemptIndex += 1;
    }

    void OnTimerFinished()
    {
        trialsSystem.OnTimerFinished();
        energyBar.DepleteBar();
        cadaverRoot.EndLift();
        // The rep collider is switched off when the round ends.
        SetRepColliderActive(false);
    }

    void OnFoodEat(FoodSource food)
    {
        // StartTimer does nothing while the timer runs, so eating during a round does not restart
        // it.
        this.multiplierTimer.StartTimer();

        numberOfFoodObjectsActive--;

        GetComponent<Animator>().SetBool("eat", true);

        mouth.PlayChewSound();

        if (!GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("doLift"))
        {
            GetComponent<Animator>().SetFloat("SPM", 0);
            this.cadaverRoot.BeginLift();
            SetRepColliderActive(true);
        }

        trialsSystem.OnDigestion(food);
    }

    private void SetRepColliderActive(bool status)
    {
        this.repCounter.gameObject.SetActive(status);
    }


}
