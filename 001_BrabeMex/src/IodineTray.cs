/*
 * A glue tray variant whose fuming agent is iodine. When an object tagged IodinePour enters the
 * trigger, a powder clump is shown, a sound plays and the added flag is set, all only once. The
 * overridden hasGlue reports that flag, so anything reading hasGlue learns whether iodine was
 * added. Smoke particles and their sound run while the tray cooks on a turned-on hot plate, and
 * StopCooking halts both.
 */
using UnityEngine;
using BrabeMex.Misc;

public class IodineTray : GlueTray
{
    [SerializeField] private ParticleSystem smokeParticleEffect;
    [SerializeField] private AudioSource smokeAudioSource;
    private bool hasIodineAdded;
    [SerializeField] private TriggerDelegateObject trigger;
    [SerializeField] private GameObject iodinePowderClump;
    [SerializeField] private AudioSource iodinePowderAddAudioSource;
    
    public override bool hasGlue
    {
        get { return hasIodineAdded; }
        set { hasIodineAdded = value; }
    }
    void Start()
    {
        trigger.OnTriggerEnterEvent += AddIodine;
    }

    public override void HeatGlue(bool hotPlateOn)
    {
        if (hasGlue)
        {
            if (hotPlateOn && !isCooking)
            {
                smokeParticleEffect.Play();
                smokeAudioSource.Play();
                isCooking = true;
            }
            else
            {
                StopCooking();
            }
        }
    }
    
    public override void StopCooking()
    {
        smokeParticleEffect.Stop();
        smokeAudioSource.Stop();
        isCooking = false;
    }

    /// <summary>
    /// Each physics step starts cooking when the tray sits on a powered hot plate with iodine in
    /// it; the isCooking check keeps Play from restarting every step.
    /// </summary>
    protected override void FixedUpdate()
    {
        if (isOnHotPlate && !isCooking && hasGlue)
        {
            if (hotPlate && hotPlate.isTurnedOn)
            {
                smokeParticleEffect.Play();
                smokeAudioSource.Play();
                isCooking = true;
            }
        }
    }
    
    private void AddIodine(Collider other)
    {
        if (!hasIodineAdded)
        {
            if (other.gameObject.IsTaggedAs("IodinePour"))
            {
                iodinePowderClump.SetActive(true);
                iodinePowderAddAudioSource.Play();
                hasIodineAdded = true;
            }
        }
    }
}
