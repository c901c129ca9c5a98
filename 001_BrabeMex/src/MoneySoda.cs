    /*
     * Handles a drinkable can. Squeezing it or touching the head trigger runs Drink once, which
     * plays audio, waits drinkDuration and animates a crush blend shape along a curve. It then
     * burps, plays the dollar particle and starts or extends a timed money buff. The buff
     * multiplies the regulator's per-robot dollar value and restores the cached base when it
     * expires. Static fields share the buff across all cans, so overlapping drinks extend one buff
     * instead of multiplying twice. The particle and regulator are set only by
     * InitializeFromVendingMachine.
     */
    using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using BrabeMex.Misc;
    using Autohand;

    public class MoneySoda : MonoBehaviour
    {
    [SerializeField] private SkinnedMeshRenderer smr;
    [SerializeField] private int blendShapeIndex;

    [Header("Crush Settings")]
    [SerializeField] private float crushDuration = 0.25f;
    [SerializeField] private float drinkDuration = 1.5f;

    [SerializeField]
    private AnimationCurve crushCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 100f);

    [Header("Audio")]
    [SerializeField] private AudioSource drinkAudio;
    [SerializeField] private AudioSource crushAudio;
    
    [SerializeField] private AudioSource burpAudio;
    [SerializeField] private TriggerDelegateObject trigger;
    private Coroutine crushRoutine;
    
    [Header("Money Buff")]
    [SerializeField, Min(0.1f)] private float moneyBuffDuration = 30f;
    [SerializeField, Min(1f)] private int moneyMultiplier = 2;
    private Coroutine moneyAffectRoutine;

    private Grabbable grabbable;
    private LevelRegulator levelRegulator;
    private ParticleSystem dollarParticle;
    /// <summary>
    /// Shared by every can: the active flag, the pre-buff payout and the end time.
    /// </summary>
    private static bool moneyBuffActive;
    private static int cachedBaseDollarWorth;
    private static float moneyBuffEndTime;
    /// <summary>
    /// One-shot guard; a can is drunk at most once, whether by squeeze or by head trigger.
    /// </summary>
    bool hasDrank;

    private void Start()
    {
        grabbable = GetComponent<Grabbable>();
        grabbable.onSqueeze.AddListener(Drink);
        trigger.OnTriggerEnterEvent += OnSodaTriggerEnter;
    }

    private void Drink(Hand hand, Grabbable grabbable)
    {
        Drink();
    }

    [Button]
    private void Drink()
    {
        if (hasDrank)
            return;
        
        
        // Turning the trigger off stops further head-contact events after the first drink.
        trigger.gameObject.SetActive(false);
        if (drinkAudio != null)
        {
            this.drinkAudio.Play();
        }

        hasDrank = true;
        PlayCrush();
    }
    
    public void InitializeFromVendingMachine(LevelRegulator levelRegulator, ParticleSystem dollarParticle)
    {
        this.dollarParticle = dollarParticle;
        this.levelRegulator = levelRegulator;
    }
    
    public void PlayCrush()
    {
        if (crushRoutine != null)
            StopCoroutine(crushRoutine);

        crushRoutine = StartCoroutine(CrushRoutine());
    }
    
    private void OnSodaTriggerEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs("Head_Trigger"))
        {
            Drink();
        }
        
    }

    private IEnumerator CrushRoutine()
    {
        float t = 0f;
        // The crush waits until the drinking sound has had drinkDuration seconds.
        yield return new WaitForSeconds(drinkDuration);
        if (crushAudio != null)
            crushAudio.Play();

        while (t < crushDuration)
        {
            t += Time.deltaTime;
            float normalized = Mathf.Clamp01(t / crushDuration);
            float curveValue = crushCurve.Evaluate(normalized);

            if (smr != null)
                smr.SetBlendShapeWeight(blendShapeIndex, curveValue);

            yield return null;
        }
        
        
        // Forces the final weight in case the last frame evaluated the curve short of its end.
        if (smr != null)
            smr.SetBlendShapeWeight(blendShapeIndex, 100);
        
        if (burpAudio != null)
            burpAudio.Play();

        // Set only through InitializeFromVendingMachine, so a can that was never initialized has
        // no particle to play here.
        dollarParticle.Play();
        StartOrRefreshMoneyBuff();
        crushRoutine = null;
    }

    private void StartOrRefreshMoneyBuff()
    {
        if (levelRegulator == null)
            return;

        // Moving the shared end time extends any running buff; drinking with 10 s left makes it
        // end 30 s from now.
        moneyBuffEndTime = Time.time + moneyBuffDuration;
        LabReport.Instance.AddWithTimeStamp("Drank money soda for extra money gain");
        if (moneyAffectRoutine == null)
            moneyAffectRoutine = StartCoroutine(MoneyAffectRoutine());
    }

    private IEnumerator MoneyAffectRoutine()
    {
        // Only the first active buff caches and multiplies, so with base 5 and multiplier 2 the
        // value becomes 10 and later drinks only extend it.
        if (!moneyBuffActive)
        {
            moneyBuffActive = true;
            cachedBaseDollarWorth = levelRegulator.DollarValueOfEachRobotForThisLevel;
            levelRegulator.SetDollarWorthForLevel(cachedBaseDollarWorth * moneyMultiplier);
        }

        while (Time.time < moneyBuffEndTime)
            yield return null;

        // Writes back the cached base, which overwrites any payout change made while the buff ran.
        levelRegulator.SetDollarWorthForLevel(cachedBaseDollarWorth);
        moneyBuffActive = false;
        moneyAffectRoutine = null;
    }

    private void OnDestroy()
    {
        // The buff flag is shared by all cans, so a can destroyed mid-buff (a scene change)
        // releases it; otherwise no later can would apply the buff.
        if (moneyAffectRoutine != null)
            moneyBuffActive = false;
    }
}
