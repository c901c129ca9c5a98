/*
 * Fades two crowd groups' shared materials in and then back out as a chain of four coroutine
 * stages: group1 in, group2 in, group1 out, group2 out. Each stage increments trackRenderer, moves
 * alpha toward targetAlpha every frame, then hands off to ChangeNextAlpha, which picks the next
 * stage from that counter. The stages share the counter, material, colour and alpha fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrowdFadeInEffect : MonoBehaviour
{
    [SerializeField] private GameObject GroupA;
    [SerializeField] private GameObject GroupB;

    [SerializeField] private Renderer group1;
    [SerializeField] private Renderer group2;

    public float alphaChangeSpeed = 0.5f;
    public float targetAlpha = 1.0f;

    private int trackRenderer;

    private Material material;
    private Color originalColor;
    private float currentAlpha;

    public void ChangeAlpha()
    {
        GroupA.SetActive(true);
        GroupB.SetActive(true);

        targetAlpha = 1f;
        // Starting at 1 makes the first coroutine's increment give 2, which later selects the
        // group2 fade-in.
        trackRenderer = 1;

        if (group1 != null)
        {
            // Changing a sharedMaterial alters every renderer that uses that material, not only
            // this group's.
            material = group1.sharedMaterial;
            originalColor = material.color;
            currentAlpha = originalColor.a;
        }
        else
        {
            Debug.LogError("No Renderer component found on this GameObject.");
            enabled = false;
        }

        StartCoroutine(ChangeAlphaOverTime(material));
    }

    private IEnumerator ChangeAlphaOverTime(Material material)
    {

        trackRenderer++;
        Debug.Log("Fade started");
        // Mathf.MoveTowards lands exactly on the target, so this exact comparison ends the loop;
        // at speed 0.5 a full 0-to-1 fade takes about two seconds.
        while (currentAlpha != targetAlpha)
        {
            currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, alphaChangeSpeed * Time.deltaTime);
            Color newColor = new Color(originalColor.r, originalColor.g, originalColor.b, currentAlpha);
            material.color = newColor;
            yield return null;
        }
        Debug.Log("Fade ended");

        // After each stage the counter reads 2, 3, 4 and then 5; the stage that ends at 5 is the
        // last.
        if(trackRenderer < 5)
            ChangeNextAlpha();
    }

    private void ChangeNextAlpha()
    {
        switch (trackRenderer)
        {
            case 2:
                material = group2.sharedMaterial;
                originalColor = material.color;
                currentAlpha = originalColor.a;
                StartCoroutine(ChangeAlphaOverTime(material));
                break;
            case 3:
                ClearAllAlphas();
                break;
            case 4:
                material = group2.sharedMaterial;
                originalColor = material.color;
                currentAlpha = originalColor.a;
                targetAlpha = 0f;
                StartCoroutine(ChangeAlphaOverTime(material));
                break;
        }
    }

    public void ClearAllAlphas()
    {
        // ClearAllAlphas can also be called directly; setting 3 starts the chain at the group1
        // fade-out, and the group2 fade-out follows.
        trackRenderer = 3;
        targetAlpha = 0f;
        material = group1.sharedMaterial;
        originalColor = material.color;
        currentAlpha = originalColor.a;
        StartCoroutine(ChangeAlphaOverTime(material));
    }
}
