/*
 * Drives a bar's vertical scale as an energy level from 0 to 1. An ingestion, received by
 * telegram, raises the target and starts a timed lerp upward. When the scale reaches the target,
 * the bar switches to lerping back down to zero. FixedUpdate ticks the active phase, and the
 * upward phase wins when both flags are set. DepleteBar, also a telegram, forces the drop toward
 * zero over one second and zeroes the RepScaler multiplier. RepScaler reads energyTotal, which
 * mirrors the bar height, together with the two percentages.
 */
using TMPro;
using UnityEngine;
using Photon.Pun;
using TelegramSystem;

public class EnergyBar : MonoBehaviour, ILazyTelegram
{
    [SerializeField] private CadaverMouth cadaverMouth;
    [SerializeField] private CadaverRoot cadaverRoot;
    [SerializeField] private MultiplierTimer timer;
    [SerializeField] private RepScaler repScaler;
    private Transform graphForeground;

    private const float ENERGYMAXVALUE = 1f;
    public float energyTotal = 0f;
    public float midTermEnergyPercentage = 0f;
    public float longTermEnergyPercentage = 0f;
    
 
    private bool isDecreasingEnergy = false;
    private bool isIncreasingEnergy = false;

    private float targetEnergy;
    private float currentEnergy;
    private float timeElapsed;
    /// <summary>
    /// Seconds for the current lerp; each ingestion adds its energy times 20, so 0.05 of energy
    /// adds 1 second. It goes back to 0 only when the downward phase finishes.
    /// </summary>
    private float lerpDuration;

    #region network

    private PhotonView photonView;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    #endregion

    public void LazyRegister()
    {
        // LazyRegister can run before Awake, so the PhotonView is fetched here if it is still
        // missing.
        if (!photonView) Awake();

        Telegram.Register("DepleteBar", photonView, DepleteBar);
        Telegram.Register("IngestFood", photonView, new System.Action<FoodSource>(OnIngestion));
    }

    private void Start()
    {
        graphForeground = GetComponent<Transform>();
    }

    public void DepleteBar()
    {
        isIncreasingEnergy = false;
        isDecreasingEnergy = true;
        lerpDuration = 1;
        targetEnergy = 0;
        repScaler.scaleMultiplier = 0;
    }

    public void OnIngestion(FoodSource foodSource)
    {
        // Fractions of the food's weighted total; for example, mid-term 0.2 out of a total of 1.0
        // gives 0.2. A total of 0 gives NaN or infinity here.
        midTermEnergyPercentage = foodSource.midTermEnergyValue / foodSource.energyTotal;
        longTermEnergyPercentage = foodSource.longTermEnergyValue / foodSource.energyTotal;


        IngestFood(foodSource.energyTotal);
    }

    private void FixedUpdate()
    {
        if (isIncreasingEnergy)
        {
            TickGraphUp();
        }
        else if (isDecreasingEnergy)
        {
            TickGraphDown();
        }
    }

    private void IngestFood(float energyTotal)
    {
        isIncreasingEnergy = true;

        timeElapsed = 0;
        // The target is capped at ENERGYMAXVALUE; for example, a target of 0.8 plus 0.5 gives 1,
        // not 1.3.
        targetEnergy = Mathf.Min(targetEnergy + energyTotal, ENERGYMAXVALUE);
        // The lerp restarts from the bar's present height, so eating while the bar is falling
        // continues upward from where it stands.
        currentEnergy = graphForeground.localScale.y;
        lerpDuration += energyTotal * 20;

        // The bar aims no higher than 1, and above 1 the running total is not increased.
        if (this.energyTotal + energyTotal >= ENERGYMAXVALUE)
        {
            return;
        }

        this.energyTotal += energyTotal;
    }

    private void TickGraphUp()
    {
        if (graphForeground.localScale.y < targetEnergy)
        {
            if (energyTotal < 1) energyTotal = Mathf.Lerp(currentEnergy, targetEnergy, timeElapsed / lerpDuration);
            // Change the height of graph by using local scale, not transform scale
            graphForeground.localScale = new Vector3(1, energyTotal, 1);
            timeElapsed += Time.deltaTime;
        }
        else
        {
            energyTotal = targetEnergy;
            EndBuildUp();
        }
    }

    private void EndBuildUp()
    {
        isDecreasingEnergy = true;
        isIncreasingEnergy = false;

        targetEnergy = 0;
        currentEnergy = energyTotal;
        timeElapsed = 0;
    }

    private void TickGraphDown()
    {
        if (graphForeground.localScale.y > targetEnergy)
        {
            energyTotal = Mathf.Lerp(currentEnergy, targetEnergy, timeElapsed / lerpDuration);

            graphForeground.localScale = new Vector3(1, energyTotal, 1);
            timeElapsed += Time.deltaTime;
        }
        else
        {
            energyTotal = targetEnergy;
            isDecreasingEnergy = false;
            // Clearing the duration here makes the next ingestion build its lerp time from zero
            // again.
            lerpDuration = 0;
        }
    }
}
