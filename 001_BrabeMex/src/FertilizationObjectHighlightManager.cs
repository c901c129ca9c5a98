/*
 * Shows and hides guidance visuals driven by ScriptableEvents: a cervix highlight whose alpha
 * pulses through LeanTween, and a set of oviduct arrows. Start hides everything, zeroes the cervix
 * material's alpha and subscribes the handlers, and OnDestroy removes them. Ending the arrows
 * raises OnBeginUterusContractSection, which hands the next section to its listeners.
 */
using Gasimo.Subtitles;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

public class FertilizationObjectHighlightManager : MonoBehaviour
{
    public delegate void OnBeginUterusContractSectionDelegate();
    public OnBeginUterusContractSectionDelegate OnBeginUterusContractSection;


    [Header("Cervix")]
    [SerializeField] private GameObject cervixHighlightObject;
    [SerializeField] private MeshRenderer cervixHighlightMeshRenderer;
    [SerializeField] private ScriptableEvent cervixHighlightEvent;

    private Material cervixHighlightMaterial;

    [SerializeField] private float transitionDuration = 1f;
    /// <summary>
    /// Passed to setLoopPingPong as the loop count for the cervix fade.
    /// </summary>
    [SerializeField] private int repeatCount = 2;
    

    [Header("Uterus")]
    [SerializeField] private GameObject uterusHighlightObject;
    [SerializeField] private MeshRenderer uterusHighlightMeshRenderer;



    [SerializeField] private GameObject[] oviductsBobArrows;

    [Header("Oviducts")]
    [SerializeField] private Material ciliaMaterial;




    [Header("Scriptable Events")]
    [SerializeField] private ScriptableEvent highlightCervixEvent;
    [SerializeField] private ScriptableEvent beginOviductsArrowEvent;
    [SerializeField] private ScriptableEvent endOviductsArrowEvent;

    [Button("TestCervixHighlight")]
    private void TestCervixHighlight()
    {

        PlayCervixHighlightAnimation();
    }

    void Start()
    {
        foreach(GameObject arrow in oviductsBobArrows)
        {
            arrow.SetActive(false);
        }

        // sharedMaterial is the asset itself, so alpha writes reach every renderer using it;
        // zeroing it here makes the highlight start invisible.
        cervixHighlightMaterial = cervixHighlightMeshRenderer.sharedMaterial;
        var newColor = cervixHighlightMaterial.color;
        newColor.a = 0;
        cervixHighlightMaterial.color = newColor;
        cervixHighlightObject.SetActive(false);

        uterusHighlightObject.SetActive(false);

        // Handlers are added in Start and removed in OnDestroy; the events must exist before this object
        // starts.
        beginOviductsArrowEvent.onEventRaised += PlayOviductsBob;
        endOviductsArrowEvent.onEventRaised += EndOviductsBob;

        cervixHighlightEvent.onEventRaised += PlayCervixHighlightAnimation;
    }

    void OnDestroy()
    {
        beginOviductsArrowEvent.onEventRaised -= PlayOviductsBob;
        endOviductsArrowEvent.onEventRaised -= EndOviductsBob;

        cervixHighlightEvent.onEventRaised -= PlayCervixHighlightAnimation;
    }



    public void PlayCervixHighlightAnimation()
    {
        // Null until Start runs, so a call from an event or the test button before then does
        // nothing.
        if (cervixHighlightMaterial == null)
        {
            return;
        }

        cervixHighlightObject.SetActive(true);

        // Tweens alpha from 0 to 1 over transitionDuration and back, repeating according to
        // repeatCount; the object is left active afterwards.
        LeanTween.value(gameObject, 0f, 1f, transitionDuration)
            .setOnUpdate((float alpha) =>
            {
                SetAlpha(cervixHighlightMaterial, alpha);
            })
            .setLoopPingPong(repeatCount);
    }

    private void PlayOviductsBob()
    {
        foreach(GameObject arrow in oviductsBobArrows)
        {
            arrow.SetActive(true);
        }
    }

    private void EndOviductsBob()
    {
        OnBeginUterusContractSection?.Invoke();

        foreach (GameObject arrow in oviductsBobArrows)
        {
            arrow.SetActive(false);
        }
    }

    void SetAlpha(Material mat, float alpha)
    {
        if (mat != null)
        {
            Color color = mat.color;
            color.a = alpha;
            mat.color = color;
        }
    }

    /// <summary>
    /// Splits totalDuration evenly into repeatCount cycles, so 2 seconds with repeatCount 4 gives
    /// 0.5 seconds each; the parameter hides the field of the same name.
    /// </summary>
    System.Collections.IEnumerator LerpEmissionColor(Material mat, Color startColor, Color endColor, int repeatCount, float totalDuration)
    {
        float durationPerCycle = totalDuration / repeatCount;
        int cyclesCompleted = 0;

        // A repeatCount of 0 or less skips the loop and only applies startColor.
        while (cyclesCompleted < repeatCount)
        {
            float elapsedTime = 0f;
            while (elapsedTime < durationPerCycle)
            {
                elapsedTime += Time.deltaTime;
                float t = elapsedTime / durationPerCycle;
                // For t between 0 and 1, Mathf.PingPong returns t, so each cycle runs from
                // startColor to endColor and the next cycle starts again at startColor.
                Color currentColor = Color.Lerp(startColor, endColor, Mathf.PingPong(t, 1f));
                mat.SetColor("_EmissionColor", currentColor);
                yield return null;
            }
            cyclesCompleted++;
        }

        // Ensure the final color is the start color
        mat.SetColor("_EmissionColor", startColor);
    }
}
