/*
 * Plays a repeating blink sequence on the emission of five lights: a coroutine flashes lights 4,
 * 1, 0 and 3 in turn, then flashes all five twice, each step lasting half a second, and switches
 * everything off before the next cycle. StopPattern ends the loop after the cycle in progress
 * finishes.
 */
using UnityEngine;
using System.Collections;

public class LightPattern : MonoBehaviour
{
    /// <summary>
    /// Holds the first material of each of the five lights; MeshRenderer.materials gives
    /// per-renderer instances, so emission changes here affect only these lights.
    /// </summary>
    private Material[] materials;

    [SerializeField]
    private GameObject[] lights;

    private float delayBetweenToggles = 0.5f;

    /// <summary>
    /// One flag shared by the single and all-light toggles; it flips on every toggle, so the
    /// sequence relies on toggles coming in pairs.
    /// </summary>
    private bool isEmissiveOn = false;

    public bool repeatPattern = false;

    // Start is called before the first frame update
    void Start()
    {
        repeatPattern = true;
        // Fixed at five entries, so lights must hold at least five objects with a MeshRenderer.
        materials = new Material[5]; 
        AllocateMaterials();
        // Ensure materials are assigned and initialize emission state
        if (materials.Length == 0)
        {
            Debug.LogWarning("No materials assigned to the script.");
            return;
        }
        StartCoroutine(ToggleEmissionSequence());
    }

    private void AllocateMaterials()
    {
        materials[0] = lights[0].GetComponent<MeshRenderer>().materials[0];
        materials[1] = lights[1].GetComponent<MeshRenderer>().materials[0];
        materials[2] = lights[2].GetComponent<MeshRenderer>().materials[0];
        materials[3] = lights[3].GetComponent<MeshRenderer>().materials[0];
        materials[4] = lights[4].GetComponent<MeshRenderer>().materials[0];
        Debug.Log("Materials allocated");
        ResetAllMaterials();
    }

    private IEnumerator ToggleEmissionSequence()
    {
        // The flag is read only at the top of a cycle, so a stop request waits out the rest of the
        // current twelve steps, up to six seconds.
        while (repeatPattern)
        {
            Debug.Log("Pattern started");
            ToggleEmission(4);
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleEmission(4);
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleEmission(1);
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleEmission(1);
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleEmission(0);
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleEmission(0);
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleEmission(3);
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleEmission(3);
            yield return new WaitForSeconds(delayBetweenToggles);

            // Trace: after four on/off pairs the flag is false again, so these four calls give all
            // on, all off, all on, all off.
            ToggleAllEmission();
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleAllEmission();
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleAllEmission();
            yield return new WaitForSeconds(delayBetweenToggles);

            ToggleAllEmission();
            yield return new WaitForSeconds(delayBetweenToggles);
            ResetAllMaterials();
        }
    }

    private void ToggleEmission(int index)
    {
        // Toggle the emission on or off for the material at the given index
        isEmissiveOn = !isEmissiveOn;

        // Example: with the flag false, ToggleEmission(4) sets it true and lights 4; the next
        // ToggleEmission(4) sets it false and darkens 4.
        if (isEmissiveOn)
        {
            materials[index].EnableKeyword("_EMISSION");
        }
        else
        {
            materials[index].DisableKeyword("_EMISSION");
        }
    }

    private void ToggleAllEmission()
    {
        // Toggle the emission on or off for all materials
        isEmissiveOn = !isEmissiveOn;

        foreach (Material material in materials)
        {
            if (isEmissiveOn)
            {
                material.EnableKeyword("_EMISSION");
            }
            else
            {
                material.DisableKeyword("_EMISSION");
            }
        }
    }
    private void ResetAllMaterials()
    {
        foreach (Material material in materials)
        {
            material.DisableKeyword("_EMISSION");
        }
    }

    public void StopPattern()
    {
        Debug.Log("Pattern ended");
        repeatPattern = false;
    }
}
