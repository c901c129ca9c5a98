/*
 * Ties a spray bottle to freezing conveyor belts. Each spray start uses up one of a fixed number
 * of sprays, enables the spray trigger's box collider, and animates the liquid material's "Fill"
 * value down by one slice; spray end disables the collider again. A collider tagged "ConveyorBelt"
 * with a ConveyorModification that enters the enabled trigger gets frozen. After the last spray
 * the bottle's canSpray is cleared and the snowflake particle object is turned off.
 */
using System.Collections;
using UnityEngine;
using BrabeMex.Misc;

public class ConveyorFreezeSpray : MonoBehaviour
{
    [SerializeField] private TriggerDelegateObject sprayTrigger;
    [SerializeField] private int amountOfSpraysInBottle = 3;
    [SerializeField] private MeshRenderer liquidMeshRenderer;
    [SerializeField] private float minimumFill;
    [SerializeField] private float maximumFill;
    [SerializeField] private ParticleSystem snowflakeParticle;
    [SerializeField] private float fillLerpDuration = 0.35f;

    private float currentFill;
    private SprayBottle sprayBottle;
    private Coroutine fillRoutine;
    private int spraysRemaining;
    private float fillPerSpray;

    private void Awake()
    {
        sprayBottle = GetComponent<SprayBottle>();
        sprayBottle.OnSprayStart.AddListener(HandleSprayStart);
        sprayBottle.OnSprayEnd.AddListener(HandleSprayEnd);

        // The collider stays off until a spray starts, so belts are only affected while spraying.
        sprayTrigger.GetComponent<BoxCollider>().enabled = false;
        sprayTrigger.OnTriggerEnterEvent += OnSprayTriggerEnter;

        spraysRemaining = amountOfSpraysInBottle;

        Material mat = liquidMeshRenderer.material;
        // The start fill comes from the material rather than maximumFill; each spray takes (max -
        // min) / sprays, so 0.2 to 0.8 over 3 sprays gives 0.2 per spray.
        currentFill = mat.GetFloat("Fill");

        // One spray = one slice
        fillPerSpray = (maximumFill - minimumFill) / amountOfSpraysInBottle;
    }

    public void HandleSprayStart()
    {
        // An empty bottle ignores further spray starts.
        if (spraysRemaining <= 0)
            return;


        // Vibrates only the first holder, and only when one exists.
        if (sprayBottle.grabbable.IsHeld() && sprayBottle.grabbable.GetHeldBy().Count >0 && sprayBottle.grabbable.GetHeldBy()[0])
        {
            sprayBottle.grabbable.GetHeldBy()[0].PlayHapticVibration(0.5f, 0.5f);
        }


        sprayTrigger.GetComponent<BoxCollider>().enabled = true;

        // Clamped so the fill never animates below minimumFill.
        float targetFill = Mathf.Max(minimumFill, currentFill - fillPerSpray);

        // A new spray stops the running animation and starts from the previous target, since
        // currentFill already holds that value.
        if (fillRoutine != null)
            StopCoroutine(fillRoutine);

        fillRoutine = StartCoroutine(LerpFill(currentFill, targetFill, fillLerpDuration));

        currentFill = targetFill;
        spraysRemaining--;

        // When empty, disable spraying and turn off snowflake particle
        if (spraysRemaining == 0)
        {
            sprayBottle.canSpray = false;
            snowflakeParticle.gameObject.SetActive(false);
        }
    }

    public void HandleSprayEnd()
    {
        sprayTrigger.GetComponent<BoxCollider>().enabled = false;
    }

    /// <summary>
    /// Animates the material's Fill from one value to another with SmoothStep, which clamps the
    /// ratio, and sets the exact end value afterwards.
    /// </summary>
    private IEnumerator LerpFill(float from, float to, float duration)
    {
        float t = 0f;
        Material mat = liquidMeshRenderer.material;

        while (t < duration)
        {
            t += Time.deltaTime;
            float value = Mathf.SmoothStep(from, to, t / duration);
            mat.SetFloat("Fill", value);
            yield return null;
        }

        mat.SetFloat("Fill", to);
    }

    /// <summary>
    /// Freezes only belts that carry a ConveyorModification component.
    /// </summary>
    private void OnSprayTriggerEnter(Collider other)
    {
        if (other.gameObject.IsTaggedAs("ConveyorBelt"))
        {
            if (other.GetComponent<ConveyorModification>())
            {
                other.GetComponent<ConveyorModification>().FreezeConveyorBelt();
            }
        }
    }
}
