/*
 * Plays steam, bubble and bubbling-sound effects while a tray holding glue sits on a turned-on hot
 * plate. Cooking starts either through HeatGlue or through FixedUpdate polling, and isCooking
 * keeps the effects from being restarted while they already play.
 */
using UnityEngine;

public class GlueTray : MonoBehaviour
{
    [SerializeField] private ParticleSystem steamParticleEffect;
    [SerializeField] private ParticleSystem bubblesParticleEffect;
    [SerializeField] private GameObject glueObject;
    [SerializeField] private AudioSource bubblingAudioSource;

    protected ForensicsHotPlate hotPlate;

    public bool isOnHotPlate { get; set; }
    /// <summary>
    /// Glue counts as present while the glue object's local Y scale is above 0.2. The setter
    /// discards its value, though overrides may replace both accessors.
    /// </summary>
    public virtual bool hasGlue { get { return glueObject.transform.localScale.y > 0.2f; } set { } }
    public bool isCooking { get; set; }

    public virtual void HeatGlue(bool hotPlateOn)
    {
        if (hasGlue)
        {
            // Example: with glue present, HeatGlue(true) starts the effects; a second
            // HeatGlue(true) while cooking, or any HeatGlue(false), goes to StopCooking.
            if (hotPlateOn && !isCooking)
            {
                steamParticleEffect.Play();
                bubblesParticleEffect.Play();
                bubblingAudioSource.Play();

                isCooking = true;
            }
            else StopCooking();
        }
    }


    public virtual void StopCooking()
    {
        steamParticleEffect.Stop();
        bubblesParticleEffect.Stop();
        bubblingAudioSource.Stop();

        isCooking = false;
    }

    public void SetOnHotplate(ForensicsHotPlate hotPlateRef)
    {
        hotPlate = hotPlateRef;
    }

    public void RemoveFromHotPlate()
    {
        hotPlate = null;
    }

    protected virtual void FixedUpdate()
    {
        // Needs both the isOnHotPlate flag and a hot plate reference; Unity's bool check treats a
        // destroyed plate as missing.
        if (isOnHotPlate && !isCooking && hasGlue && hotPlate && hotPlate.isTurnedOn)
        {
            steamParticleEffect.Play();
            bubblesParticleEffect.Play();
            bubblingAudioSource.Play();

            isCooking = true;
        }
    }
}
